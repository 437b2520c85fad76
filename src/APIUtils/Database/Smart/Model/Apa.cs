/*
 * Entity Framework Core mapping for the APA table, keyed by APA_ID, with five text columns and an
 * execution timestamp. Each text property passes its value through the inherited Truncate, using
 * the same limit as its StringLength attribute, and trims it. It trims again on read, so a null
 * stays null and callers never see surrounding spaces.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace APIUtils.Database.Smart.Model;

[Table("APA")]
[PrimaryKey(nameof(ApaId))]
public class Apa : ModelBase
{
    /// <summary>
    /// Backing fields hold values that are already cut and trimmed, so assign through the
    /// properties to keep the length limits.
    /// </summary>
    private string _apaNome;
    private string _apaVersao;
    private string _apaComando;
    private string _apaStatus;
    private string _apaErro;

    [Column("APA_ID")]
    public int ApaId { get; set; }

    [Column("APA_NOME")]
    [System.ComponentModel.DataAnnotations.StringLength(100)]
    public string ApaNome
    {
        get => _apaNome?.Trim();
        set => _apaNome = Truncate(value, 100)?.Trim();
    }

    [Column("APA_VERSAO")]
    [System.ComponentModel.DataAnnotations.StringLength(20)]
    public string ApaVersao
    {
        get => _apaVersao?.Trim();
        set => _apaVersao = Truncate(value, 20)?.Trim();
    }
    
    [Column("APA_COMANDO")]
    [System.ComponentModel.DataAnnotations.StringLength(100)]
    public string ApaComando
    {
        get => _apaComando?.Trim();
        set => _apaComando = Truncate(value, 100)?.Trim();
    }

    [Column("APA_EXECUTADO")]
    public DateTime ApaExecutado { get; set; }
    
    [Column("APA_STATUS")]
    [System.ComponentModel.DataAnnotations.StringLength(10)]
    public string ApaStatus
    {
        get => _apaStatus?.Trim();
        set => _apaStatus = Truncate(value, 10)?.Trim();
    }
    
    [Column("APA_ERRO")]
    [System.ComponentModel.DataAnnotations.StringLength(100)]
    public string ApaErro
    {
        get => _apaErro?.Trim();
        set => _apaErro = Truncate(value, 100)?.Trim();
    }
}
