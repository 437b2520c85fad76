using System.Text.Json;
using System.Text.Json.Nodes;
using APIUtils.Database.Smart.Context.SqlServerOracle;
using APIUtils.ExtensionMethods;
using APIUtils.Interop;
using APIUtils.Logging;
using APIUtils.Settings;
using APIUtils.Tenants;
using APIUtils.Tenants.Interface;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace APIUtils.Tests;

public class UtilitariosTests
{
    public record Pedido(string Codigo);

    /// <summary>
    /// BaseModel subtypes that exercise how ToDictionary flattens nested objects, arrays and lists.
    /// </summary>
    private class Item : BaseModel
    {
        public string Nome { get; set; } = "";
        public int Quantidade { get; set; }
    }

    private class Cliente : BaseModel
    {
        public string Nome { get; set; } = "";
        public Item Principal { get; set; } = new();
        public Item[] Itens { get; set; } = [];
        public List<Item> Extras { get; set; } = [];
        public int[] Codigos { get; set; } = [];
        public string[] Telefones { get; set; } = [];
    }

    [Fact]
    public async Task FlexibleStringConverter_AceitaNumeroNumCampoTextoPelasOpcoesDaApi()
    {
        await using var api = await ExemploApi.Inicia(Banco.Novo("json"));
        // Uses the options registered by the API, so these checks cover its converters and
        // settings, not the serializer defaults.
        var opcoes = api.App.Services.GetRequiredService<IOptions<JsonOptions>>().Value.JsonSerializerOptions;

        // A JSON number in a string property becomes its text.
        Assert.Equal("123", JsonSerializer.Deserialize<Pedido>("{\"codigo\": 123}", opcoes)!.Codigo);
        // Property names match regardless of case, and a trailing comma is accepted.
        Assert.Equal("A1", JsonSerializer.Deserialize<Pedido>("{\"CODIGO\": \"A1\",}", opcoes)!.Codigo);
        // A boolean is not accepted for a string property.
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<Pedido>("{\"codigo\": true}", opcoes));
    }

    [Fact]
    public void FileLogger_AcrescentaMensagensExcecoesJsonEObjetos()
    {
        var caminho = Path.Combine(Directory.CreateTempSubdirectory().FullName, "api.log");
        // The logger appends to the file. A second instance on the same path adds the separator
        // after the earlier lines.
        var logger = new FileLogger(caminho);

        logger.Print("início");
        logger.Print("falhou", new InvalidOperationException("erro interno"));
        logger.PrintJson(JsonNode.Parse("{\"a\":1}")!, false);
        logger.PrintObject(new { B = 2 }, false);
        logger.PrintObject(null!, false);
        new FileLogger(caminho).PrintSeparator();

        var linhas = File.ReadAllLines(caminho);
        // Messages are prefixed with a "[yyyy-MM-dd HH:mm:ss]" timestamp.
        Assert.Matches(@"^\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\] início$", linhas[0]);
        Assert.EndsWith("] falhou", linhas[1]);
        Assert.EndsWith("] *** EXCEPTION ***", linhas[2]);
        Assert.StartsWith("System.InvalidOperationException: erro interno", linhas[4]);
        // With false, JSON and objects are written on one line without a timestamp, and a null
        // object becomes "null".
        Assert.Equal(["{\"a\":1}", "{\"B\":2}", "null"], linhas[^4..^1]);
        Assert.EndsWith(new string('=', 80), linhas[^1]);

        // An empty or blank folder path must not throw.
        new FileLogger("").Print("sem arquivo");
        new FileLogger(" ", "x.log").Print(new Exception("sem arquivo"));
    }

    [Fact]
    public void JsonExtensions_LeemOuFalhamPorTipo()
    {
        using var json = JsonDocument.Parse("""
            {"texto":"a","num":7,"numTexto":"8","dec":"1.5","obj":{"x":1},"lista":[1,2],"data":"31/12/2025","dataIso":"2025-12-31T10:00:00",
             "fracao":1.5,"grande":3000000000,"enorme":1e30,"listaMista":[1,"2",null,1.5]}
            """);

        Assert.Equal("a", json.GetStringOrExcept("texto"));
        // A property of another type throws KeyNotFoundException, the same as a missing one.
        Assert.Throws<KeyNotFoundException>(() => json.GetStringOrExcept("num"));
        Assert.Throws<KeyNotFoundException>(() => json.GetStringOrExcept("falta"));
        Assert.Equal(1, json.GetObjectOrExcept("obj")!.Value.GetProperty("x").GetInt32());
        Assert.Throws<KeyNotFoundException>(() => json.GetObjectOrExcept("falta"));
        // Called on a non-object element, it also throws.
        Assert.Throws<KeyNotFoundException>(() => json.RootElement.GetProperty("num").GetObjectOrExcept("x"));

        // The OrNull variants return null for a wrong type instead of throwing.
        Assert.Null(json.GetStringOrNull("num"));
        Assert.Null(json.GetObjectOrNull("texto"));
        // A numeric string such as "8" is accepted as an int, but "a" is not.
        Assert.Equal((7, 8, (int?)null), (json.GetIntOrNull("num"), json.GetIntOrNull("numTexto"), json.GetIntOrNull("texto")));
        Assert.Equal([1, 2], json.GetIntArrayOrNull("lista")!);
        Assert.Null(json.GetIntArrayOrNull("num"));
        // 1.5 is not whole, 3000000000 exceeds Int32, and one bad item makes the whole array null.
        Assert.Equal(((int?)null, (int?)null, (int[]?)null), (json.GetIntOrNull("fracao"), json.GetIntOrNull("grande"), json.GetIntArrayOrNull("listaMista")));
        // 1e30 is beyond decimal's range (about 7.9e28), so the result is null.
        Assert.Null(json.GetDecimalOrNull("enorme"));
        // A string with a '.' decimal separator is accepted: "1.5" gives 1.5.
        Assert.Equal((7.0, 1.5, (double?)null), (json.GetDoubleOrNull("num"), json.GetDoubleOrNull("dec"), json.GetDoubleOrNull("falta")));
        Assert.Equal((7m, 1.5m), (json.GetDecimalOrNull("num"), json.GetDecimalOrNull("dec")));
        // Both dd/MM/yyyy and ISO 8601 text are parsed.
        Assert.Equal(new DateTime(2025, 12, 31), json.GetDateTimeOrNull("data"));
        Assert.Equal(new DateTime(2025, 12, 31, 10, 0, 0), json.GetDateTimeOrNull("dataIso"));
        Assert.Null(json.GetDateTimeOrNull("texto"));
    }

    [Fact]
    public void CommonEExceptionExtensions()
    {
        // Shifts by the given places: 12.34 × 10² = 1234.
        Assert.Equal(1234, 12.34m.DecimalToInt(2));
        Assert.Equal("abc", "abcdef".Truncate(3));
        Assert.Equal("ab", "ab".Truncate(3));
        // The 30th birthday is tomorrow, so the age is still 29. A null date gives 0.
        DateTime? nascimento = DateTime.Today.AddYears(-30).AddDays(1);
        Assert.Equal(29, nascimento.CalcularIdade());
        Assert.Equal(0, ((DateTime?)null).CalcularIdade());
        // The start bound counts as inside the range.
        Assert.True(DateTime.Today.IsBetween(DateTime.Today, DateTime.Today.AddDays(1)));
        Assert.False(DateTime.Today.IsBetween(DateTime.Today.AddDays(1), DateTime.Today.AddDays(2)));

        // Each message in the chain has its line breaks replaced by a space. The formatted version
        // joins the messages with a space.
        var ex = new Exception("externa\r\nlinha", new InvalidOperationException("interna"));
        Assert.Equal(["externa linha", "interna"], ex.GetExceptionChainMessages());
        Assert.Equal("externa linha interna", ex.GetFormattedExceptionChainMessage());
    }

    [Fact]
    public void ServiceCollectionExtensions_RegistramPeloNomeDoTipo()
    {
        var services = new ServiceCollection();
        // TenantsService takes an IHttpContextAccessor, so one must be registered.
        services.AddSingleton<IHttpContextAccessor, HttpContextAccessor>();
        // Types are given by assembly-qualified name and resolved at run time.
        services.AddScopedByType(typeof(ITenantsService).AssemblyQualifiedName!, typeof(TenantsService).AssemblyQualifiedName!);
        services.AddDbContextByType(typeof(SmartDbContext).AssemblyQualifiedName!, o => o.UseSqlServer("Data Source=srv"));

        using var scope = services.BuildServiceProvider().CreateScope();
        Assert.IsType<TenantsService>(scope.ServiceProvider.GetRequiredService<ITenantsService>());
        Assert.True(scope.ServiceProvider.GetRequiredService<SmartDbContext>().Database.IsSqlServer());

        var tenants = typeof(ITenantsService).AssemblyQualifiedName!;
        // An unknown service or implementation name, an implementation of another interface, or a
        // non-DbContext type each throws ArgumentException with its own message.
        Assert.Contains("was not found", Assert.Throws<ArgumentException>(() => services.AddScopedByType("Falta", tenants)).Message);
        Assert.Contains("was not found", Assert.Throws<ArgumentException>(() => services.AddScopedByType(tenants, "Falta")).Message);
        Assert.Contains("does not implement", Assert.Throws<ArgumentException>(() =>
            services.AddScopedByType(tenants, typeof(IniService).AssemblyQualifiedName!)).Message);
        Assert.Contains("was not found", Assert.Throws<ArgumentException>(() => services.AddDbContextByType("Falta", _ => { })).Message);
        Assert.Contains("not a valid DbContext", Assert.Throws<ArgumentException>(() =>
            services.AddDbContextByType(typeof(IniService).AssemblyQualifiedName!, _ => { })).Message);
    }

    [Fact]
    public void BaseModel_ToDictionary_ComplexoESimples()
    {
        var cliente = new Cliente
        {
            Nome = "Ana", Principal = new Item { Nome = "caneta", Quantidade = 2 },
            Itens = [new Item { Nome = "lápis", Quantidade = 3 }, new Item { Nome = "papel", Quantidade = 4 }],
            Extras = [new Item { Nome = "clipe", Quantidade = 5 }], Codigos = [7, 8], Telefones = ["3333-4444"]
        };

        // Root simple properties are prefixed with the class name ("Cliente."). Nested objects are
        // prefixed with the property name. Array and list items are numbered from 1 (Itens1,
        // Itens2), and simple arrays keep the root prefix (Cliente.Codigos1).
        Assert.Equal(new Dictionary<string, object>
        {
            ["Cliente.Nome"] = "Ana", ["Principal.Nome"] = "caneta", ["Principal.Quantidade"] = 2,
            ["Itens1.Nome"] = "lápis", ["Itens1.Quantidade"] = 3, ["Itens2.Nome"] = "papel", ["Itens2.Quantidade"] = 4,
            ["Extras1.Nome"] = "clipe", ["Extras1.Quantidade"] = 5, ["Cliente.Codigos1"] = 7, ["Cliente.Codigos2"] = 8,
            ["Cliente.Telefones1"] = "3333-4444"
        }, cliente.ToDictionary());
        // Without flattening, keys are the top-level properties in declaration order, and the
        // values are the same instances.
        Assert.Equal(["Nome", "Principal", "Itens", "Extras", "Codigos", "Telefones"], cliente.ToDictionary(false).Keys);
        Assert.Same(cliente.Principal, cliente.ToDictionary(false)["Principal"]);

        using var json = cliente.ToJsonDocument();
        // The JSON uses camelCase property names.
        Assert.Equal(("Ana", "caneta", 4), (json.RootElement.GetProperty("nome").GetString(),
            json.RootElement.GetProperty("principal").GetProperty("nome").GetString(),
            json.RootElement.GetProperty("itens")[1].GetProperty("quantidade").GetInt32()));
    }
}
