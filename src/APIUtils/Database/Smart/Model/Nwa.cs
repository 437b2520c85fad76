/*
 * Maps the NWA table, keyed by NwaId, with two text columns, each capped at 4000 characters by its
 * setter and trimmed on read and write.
 */
using APIUtils.CryptoUtils;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace APIUtils.Database.Smart.Model;

/// <remarks>
/// Tabela de trace b2b.
/// </remarks>
[Table("NWA")]
[PrimaryKey(nameof(NwaId))]
public class Nwa: ModelBase
{
  private string? _nwaDescricao;
  private string? _nwaXml;
  
  [Column("NWA_ID")]
  public int NwaId { get; set; }
  
  [Column("NWA_DESCRICAO"), StringLength(4000)]
  public string? NwaDescricao
  {
    get => _nwaDescricao?.Trim();
    set => _nwaDescricao = Truncate(value, 4000)?.Trim();
  }
  
  [Column("NWA_XML"), StringLength(4000)]
  public string? NwaXml
  {
    get => _nwaXml?.Trim();
    // A longer payload is silently cut at 4000 characters, so stored XML can end in the middle of
    // an element.
    set => _nwaXml = Truncate(value, 4000)?.Trim();
  }
}
