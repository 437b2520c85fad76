using System.Text;

namespace APIUtils.CryptoUtils;

/// <summary>
/// Reversible encoding of text as framed, rotated Base64 blocks. No key is involved.
/// </summary>
public class Crypto
{
    // Delimitador para separar os campos dentro do texto
    private const string Delimiter = "|";

    /* Método para criptografar de forma complexa uma string */
    public static string Encrypt(string input)
    {
        // Converter para Base64
        var inicio = DateTime.UtcNow;
        var dto = new DateTimeOffset(inicio);
        long timestampSeconds = dto.ToUnixTimeSeconds();
        var inputTimestampInit = Convert.ToBase64String(Encoding.UTF8.GetBytes(timestampSeconds.ToString()));
        // Base64 of the delimiter is four characters, the same length as a data block, so it can
        // collide with a block. Decrypt's triple-delimiter handling covers that case.
        var encodedDelimiter = Convert.ToBase64String(Encoding.UTF8.GetBytes(Delimiter));

        string base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(input));

        // Quebrar em blocos de 4 caracteres
        var blocos = base64.Select((c, i) => i % 4 == 0 ? base64.Substring(i, Math.Min(4, base64.Length - i)) : null)
            .Where(w => w != null).ToArray();

        var blocosEmbaralhados = new List<string?>();
        // Rotates the first block to the end. For "abcdef", Base64 "YWJjZGVm" becomes blocks
        // "ZGVm","YWJj". Decrypt undoes this by moving the last block back to the front.
        blocosEmbaralhados.AddRange(blocos.Skip(1));
        blocosEmbaralhados.AddRange(blocos.Take(1));

        // The closing stamp is read after the work, so it is never earlier than the opening one.
        // Decrypt rejects a message whose order is reversed.
        inicio = DateTime.UtcNow;
        dto = new DateTimeOffset(inicio);
        timestampSeconds = dto.ToUnixTimeSeconds();
        var inputTimestampEnd = Convert.ToBase64String(Encoding.UTF8.GetBytes(timestampSeconds.ToString()));
        
        // Empty input has no blocks. Decrypt then sees only two parts and throws.
        string final = $"{inputTimestampInit}{encodedDelimiter}{String.Join(encodedDelimiter, blocosEmbaralhados)}{encodedDelimiter}{inputTimestampEnd}";

        return Convert.ToBase64String(Encoding.UTF8.GetBytes(final));
    }

    /* Método para descriptografar uma string */
    public static string Decrypt(string encrypted)
    {
        var encodedDelimiter = Convert.ToBase64String(Encoding.UTF8.GetBytes(Delimiter));

        encrypted = Encoding.UTF8.GetString(Convert.FromBase64String(encrypted));

        // Dividir o texto descriptografado usando o delimitador codificado; um bloco igual ao delimitador
        // codificado fica entre dois delimitadores (três seguidos) e é mantido como bloco
        string[] partes = encrypted
            .Replace(encodedDelimiter + encodedDelimiter + encodedDelimiter, encodedDelimiter + Delimiter + encodedDelimiter)
            .Split(encodedDelimiter, StringSplitOptions.RemoveEmptyEntries)
            .Select(parte => parte == Delimiter ? encodedDelimiter : parte).ToArray();

        // Needs at least an opening stamp, one block and a closing stamp.
        if (partes.Length < 3)
        {
            throw new Exception("Formato inválido [1]!");
        }

        // Validar timestamp inicial
        var timestampInit = partes[0];
        var inicio =
            DateTimeOffset.FromUnixTimeSeconds(long.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(
                timestampInit)))).UtcDateTime;

        // Validar timestamp final
        var timestampEnd = partes[^1];
        var fim = DateTimeOffset.FromUnixTimeSeconds(
            long.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(timestampEnd)))).UtcDateTime;
        // Only the order of the stamps is checked, not their age.
        if (inicio > fim)
        {
            throw new Exception("Formato inválido [2]!");
        }

        // Restaurar a ordem original
        // Obtém todos os blocos sem timestamps
        string[] blocosEmbaralhados = partes.Skip(1).Take(partes.Length - 2).ToArray();
        
        List<string> blocosOriginais = new List<string>();
        // With a single block, Skip takes it and Take adds nothing, so it stays unchanged.
        blocosOriginais.AddRange(blocosEmbaralhados.Skip(blocosEmbaralhados.Length-1));
        blocosOriginais.AddRange(blocosEmbaralhados.Take(blocosEmbaralhados.Length-1));
        
        // Juntar os blocos
        string base64 = String.Join("", blocosOriginais);

        // Converter de Base64 para texto original
        return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
    }
}
