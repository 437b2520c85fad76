/*
 * Entity Framework Core mapping for the APS table, keyed by APS_ID. Name and version both use a
 * 100-character limit for truncation and for StringLength, and both are trimmed on write and on
 * read. APS_EXECUTADO is a non-nullable DateTime.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace APIUtils.Database.Smart.Model;

[Table("APS")]
[PrimaryKey(nameof(ApsId))]
public class Aps : ModelBase
{
    private string _apsNome;
    private string _apsVersao;
    
    [Column("APS_ID")]
    public int ApsId { get; set; }
    
    [Column("APS_NOME")]
    [System.ComponentModel.DataAnnotations.StringLength(100)]
    public string ApsNome
    {
        get => _apsNome?.Trim();
        set => _apsNome = Truncate(value, 100)?.Trim();
    }
    
    [Column("APS_VERSAO")]
    [System.ComponentModel.DataAnnotations.StringLength(100)]
    public string ApsVersao
    {
        get => _apsVersao?.Trim();
        set => _apsVersao = Truncate(value, 100)?.Trim();
    }
    
    [Column("APS_EXECUTADO")]
    public DateTime ApsExecutado { get; set; }
}
