using System.Text.Json.Nodes;
using APIUtils.Email;
using APIUtils.Settings;
using Microsoft.Extensions.Configuration;

namespace APIUtils.Tests;

public class EmailTests
{
    private static void Configura(params string[] destinos)
    {
        var valores = new Dictionary<string, string?>
        {
            ["EmailSettings:SmtpServer"] = "localhost", ["EmailSettings:SmtpPort"] = "2525",
            ["EmailSettings:SmtpUser"] = "alerta@exemplo.local", ["EmailSettings:SmtpPass"] = "alerta"
        };
        // Destinations go in as indexed keys (EmailDestinos:0, EmailDestinos:1), the form
        // configuration binding reads as an array; with no arguments no key is written at all.
        for (var i = 0; i < destinos.Length; i++) valores[$"EmailSettings:EmailDestinos:{i}"] = destinos[i];
        // AppSettings.Root is static and replaced per test; the assembly-wide setting in
        // ExemploApi.cs keeps tests from running in parallel over it.
        AppSettings.Root = new ConfigurationBuilder().AddInMemoryCollection(valores).Build();
    }

    [Fact]
    public async Task SendEmail_EntregaATodosOsDestinos()
    {
        // The second address carries surrounding spaces, and the assertion on "to" expects it
        // trimmed.
        Configura("suporte@exemplo.local", " dba@exemplo.local ");

        var recebidas = await Correio.Recebidas(() =>
        {
            new EmailService().SendEmail("Alerta de teste", "Corpo do alerta: versão 1.0.5");
            return Task.CompletedTask;
        });

        var mensagem = Assert.Single(recebidas);
        Assert.Equal("alerta@exemplo.local", mensagem["from"]!.GetValue<string>());
        Assert.Equal(["suporte@exemplo.local", "dba@exemplo.local"], mensagem["to"]!.AsArray().Select(n => n!.GetValue<string>()));
        Assert.Equal("Alerta de teste", mensagem["subject"]!.GetValue<string>());
        // TrimEnd lets the recorded body end in whitespace that the sent text did not have.
        Assert.Equal("Corpo do alerta: versão 1.0.5", mensagem["body"]!.GetValue<string>().TrimEnd());
    }

    [Fact]
    public void SendEmail_SemDestinos_Falha()
    {
        Configura();
        var erro = Assert.Throws<Exception>(() => new EmailService().SendEmail("Alerta", "Corpo"));
        Assert.StartsWith("Nenhum e-mail de destino configurado", erro.Message);
    }
}
