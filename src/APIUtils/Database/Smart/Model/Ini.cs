/*
 * Maps the INI table, keyed jointly by IniIngCod and IniCod, holding one text value for each key
 * pair. All three columns are trimmed on read and on write, and cut to their declared lengths.
 */
using APIUtils.CryptoUtils;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace APIUtils.Database.Smart.Model;

/// <remarks>
/// Configurações específicas do Flex, que não estejam em CFG.
/// </remarks>
[Table("INI")]
[PrimaryKey(nameof(IniIngCod), nameof(IniCod))]
public class Ini: ModelBase
{
  private string? _iniIngCod;
  private string? _iniCod;
  private string? _iniValor;
  
  [Column("INI_ING_COD"), StringLength(10)]
  public string? IniIngCod
  {
    get => _iniIngCod?.Trim();
    set => _iniIngCod = Truncate(value, 10)?.Trim();
  }
  
  [Column("INI_COD"), StringLength(10)]
  public string? IniCod
  {
    get => _iniCod?.Trim();
    set => _iniCod = Truncate(value, 10)?.Trim();
  }
  
  /// <summary>
  /// Values over 255 characters are cut, not rejected.
  /// </summary>
  [Column("INI_VALOR"), StringLength(255)]
  public string? IniValor
  {
    get => _iniValor?.Trim();
    set => _iniValor = Truncate(value, 255)?.Trim();
  }
}
