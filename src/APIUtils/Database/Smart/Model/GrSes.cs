/*
 * Maps the GR_SES session table for Entity Framework Core, with GR_SES_ID as key. Each string
 * column keeps a private backing field. The setter cuts the value to the column length with
 * ModelBase.Truncate and then trims it, and the getter trims again, so reads never carry padding.
 * Dates, ids and the process number are plain auto-properties, stored as given.
 */
using APIUtils.CryptoUtils;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace APIUtils.Database.Smart.Model;

/// <remarks>
/// Tabela de sessões públicas. Não conter informações de caráter sigiloso. (Só para auditoria);
/// </remarks>
[Table("GR_SES")]
[PrimaryKey(nameof(GrSesId))]
public class GrSes: ModelBase
{
  /// <summary>
  /// Backing fields for the trimmed string columns; a null value stays null through both the getter
  /// and the setter.
  /// </summary>
  private string? _grSesEqpNome;
  private string? _grSesAplCod;
  private string? _grSesVersao;
  private string? _grUsrLogin;
  private string? _grSesStatus;
  private string? _grSesUserRede;
  private string? _grSesKillObs;
  private string? _grSesServerName;
  private string? _grSesRemoteAddr;
  private string? _grSesMsgUsr;
  private string? _grSesBrowser;
  
  [Column("GR_SES_ID")]
  public int GrSesId { get; set; }
	
  [Column("GR_SES_EQP_NOME"), StringLength(50)]
  public string? GrSesEqpNome
  {
    get => _grSesEqpNome?.Trim();
    // Truncation runs before trimming, so leading spaces count toward the limit: a 53-character
    // value of three spaces then 50 letters keeps the spaces plus 47 letters, and trimming leaves
    // 47 letters.
    set => _grSesEqpNome = Truncate(value, 50)?.Trim();
  }
  
  [Column("GR_SES_APL_COD"), StringLength(10)]
  public string? GrSesAplCod
  {
    get => _grSesAplCod?.Trim();
    set => _grSesAplCod = Truncate(value, 10)?.Trim();
  }  
  
  [Column("GR_SES_VERSAO"), StringLength(20)]
  public string? GrSesVersao
  {
    get => _grSesVersao?.Trim();
    set => _grSesVersao = Truncate(value, 20)?.Trim();
  }
  
  [Column("GR_SES_PID")]
  public int GrSesPid { get; set; }
  
  /// <remarks>
  /// ST$USER_ID
  /// </remarks>
  [Column("GR_USR_LOGIN"), StringLength(10)]
  public string? GrUsrLogin
  {
    get => _grUsrLogin?.Trim();
    set => _grUsrLogin = Truncate(value, 10)?.Trim();
  }
  
  [Column("GR_SES_DTHR_INI")]
  public DateTime GrSesDthrIni { get; set; }
  
  /// <summary>
  /// Nullable, unlike GrSesDthrIni, so a row can be saved without an end time.
  /// </summary>
  [Column("GR_SES_DTHR_FIM")]
  public DateTime? GrSesDthrFim { get; set; }

  /// <remarks>
  /// A = Aberta;
  /// F = Finalizada;
  /// E = Finalizada com erro ;
  /// K = Finalizada forçadamente (exterminada) pelo administrador.
  /// </remarks>
  [Column("GR_SES_STATUS"), StringLength(1)]
  public string? GrSesStatus
  {
    get => _grSesStatus?.Trim();
    // Length 1 keeps only the first character, so "Aberta" is stored as "A"; a value made only of
    // spaces becomes an empty string, not null.
    set => _grSesStatus = Truncate(value, 1)?.Trim();
  }

  /// <remarks>
  /// USER;
  /// MACHINE.
  /// </remarks>
  [Column("GR_SES_USER_REDE"), StringLength(30)]
  public string? GrSesUserRede
  {
    get => _grSesUserRede?.Trim();
    set => _grSesUserRede = Truncate(value, 30)?.Trim();
  }

  [Column("GR_SES_SID")]
  public int? GrSesSid { get; set; }
  
  [Column("GR_SES_DTHR_PULSO")]
  public DateTime? GrSesDthrPulso { get; set; }

  [Column("GR_SES_KILL_OBS"), StringLength(255)]
  public string? GrSesKillObs
  {
    get => _grSesKillObs?.Trim();
    set => _grSesKillObs = Truncate(value, 255)?.Trim();
  }

  [Column("GR_SES_KILL_DTHR")]
  public DateTime? GrSesKillDthr { get; set; }
  
  [Column("GR_SES_SERVER_NAME"), StringLength(50)]
  public string? GrSesServerName
  {
    get => _grSesServerName?.Trim();
    set => _grSesServerName = Truncate(value, 50)?.Trim();
  }
  
  [Column("GR_SES_REMOTE_ADDR"), StringLength(15)]
  public string? GrSesRemoteAddr
  {
    get => _grSesRemoteAddr?.Trim();
    // Text longer than 15 characters is cut to its first 15 characters before trimming.
    set => _grSesRemoteAddr = Truncate(value, 15)?.Trim();
  }
  
  [Column("GR_SES_MSG_USR"), StringLength(100)]
  public string? GrSesMsgUsr
  { 
    get => _grSesMsgUsr?.Trim();
    set => _grSesMsgUsr = Truncate(value, 100)?.Trim();
  }
  
  [Column("GR_SES_BROWSER"), StringLength(255)]
  public string? GrSesBrowser
  { 
    get => _grSesBrowser?.Trim();
    set => _grSesBrowser = Truncate(value, 255)?.Trim();
  }
}
