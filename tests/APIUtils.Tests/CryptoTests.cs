/*
 * Checks that Crypto.Encrypt and Crypto.Decrypt round-trip text, including non-ASCII characters
 * and a trailing '|'. It also checks that Decrypt refuses badly structured input with numbered
 * messages.
 */
using System.Text;
using APIUtils.CryptoUtils;

namespace APIUtils.Tests;

public class CryptoTests
{
    private static string B64(string texto) => Convert.ToBase64String(Encoding.UTF8.GetBytes(texto));

    [Fact]
    public void EncryptDecrypt_DevolveOTextoOriginal()
    {
        const string texto = "DSN=smart;UID=smart;PWD=çã|1";
        var cifrado = Crypto.Encrypt(texto);

        Assert.NotEqual(texto, cifrado);
        Assert.Equal(texto, Crypto.Decrypt(cifrado));
        // O último bloco em Base64 de "abc|" é o próprio delimitador codificado
        Assert.Equal("abc|", Crypto.Decrypt(Crypto.Encrypt("abc|")));
    }

    [Fact]
    public void Decrypt_RecusaFormatoInvalido()
    {
        // "abc" holds no delimiter, so it cannot be split into parts and gives error [1].
        var semPartes = Assert.Throws<Exception>(() => Crypto.Decrypt(B64("abc")));
        Assert.Equal("Formato inválido [1]!", semPartes.Message);

        var d = B64("|");
        // This is Base64 of three Base64 parts joined by the Base64 of '|'. The first part decodes
        // to 200 and the last to 100, an end earlier than the start, which Decrypt reports as
        // error [2].
        var fimAntesDoInicio = B64($"{B64("200")}{d}{B64("texto")}{d}{B64("100")}");
        var tempos = Assert.Throws<Exception>(() => Crypto.Decrypt(fimAntesDoInicio));
        Assert.Equal("Formato inválido [2]!", tempos.Message);
    }
}
