using APIUtils.CryptoUtils;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace APIUtils.Database.Smart.Model;

/// <remarks>
/// Tabela de logins ativos.
/// </remarks>
[Table("GRW")]
[PrimaryKey(nameof(GrwGuid))]
public class Grw: ModelBase
{
  private string? _grwGuid;
  private string? _grwStatus;
  private string? _grwUsrLogin;
  private string? _grwApp;
  private string? _grwGrwGuid;
  private string? _grwGuidRenew;
  
  /// <summary>
  /// This is the key. Values are trimmed and cut to 40 characters before use, so inputs that differ
  /// only in surrounding spaces or past character 40 map to the same row.
  /// </summary>
  [Column("GRW_GUID"), StringLength(40)]
  public string? GrwGuid
  { 
    get => _grwGuid?.Trim();
    set => _grwGuid = Truncate(value, 40)?.Trim();
  }
  
  /// <remarks>
  /// A = Aberto;
  /// X = Login direto pelo SSO;
  /// E = Erro;
  /// F = Finalizado;
  /// R = renovado por outro login; 
  /// T = renovado por token;
  /// P = renovado por API;
  /// V = renovado por token da mesma aplicação;
  /// S = Incompleto, criado para autenticação da API SGF.
  /// </remarks>
  [Column("GRW_STATUS"), StringLength(1)]
  public string? GrwStatus 
  { 
    // Only one character is stored, so compare against the single letters listed above. A longer
    // word is reduced to its first letter.
    get => _grwStatus?.Trim();
    set => _grwStatus = Truncate(value, 1)?.Trim();
  }

  [Column("GRW_USR_LOGIN"), StringLength(10)]
  public string? GrwUsrLogin
  {
    get => _grwUsrLogin?.Trim();
    set => _grwUsrLogin = Truncate(value, 10)?.Trim();
  }
  
  [Column("GRW_DTHR")]
  public DateTime GrwDthr { get; set; }
  
  [Column("GRW_APP"), StringLength(100)]
  public string? GrwApp
  {
    get => _grwApp?.Trim();
    set => _grwApp = Truncate(value, 100)?.Trim();
  }

  /// <remarks>
  /// TAG<SES>*</SES> da requisição.
  /// </remarks>
  [Column("GRW_GR_SES_ID")]
  public int? GrwGrSesId { get; set; }
  
  /// <remarks>
  /// TAG<GRW>*</GRW> da requisição.
  /// </remarks>
  [Column("GRW_GRW_GUID"), StringLength(40)]
  public string? GrwGrwGuid
  {
    // This has the same 40-character limit as GrwGuid, so any GrwGuid value fits here unchanged.
    get => _grwGrwGuid?.Trim();
    set => _grwGrwGuid = Truncate(value, 40)?.Trim();
  }
  
  /// <remarks>
  /// Token de renovação de sessão.
  /// </remarks>
  [Column("GRW_GUID_RENEW"), StringLength(40)]
  public string? GrwGuidRenew
  {
    // A token longer than 40 characters loses its tail without error. Only the first 40 characters
    // would then match on lookup.
    get => _grwGuidRenew?.Trim();
    set => _grwGuidRenew = Truncate(value, 40)?.Trim();
  }

  /// <remarks>
  /// Data em que o login foi finalizado.
  /// </remarks>  
  [Column("GRW_DTHR_FINALIZADA")]
  public DateTime? GrwDthrFinalizada { get; set; }
}
