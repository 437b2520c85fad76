/*
 * Maps the LWL table, keyed by LwlId, for Entity Framework Core. String columns are cut to length
 * and trimmed, like in the other models. LwlGrSesId, LwlNwaIdEnvio and LwlNwaIdRetorno are
 * non-nullable ints, so any of them left unset is saved as 0.
 */
using APIUtils.CryptoUtils;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace APIUtils.Database.Smart.Model;

[Table("LWL")]
[PrimaryKey(nameof(LwlId))]
public class Lwl: ModelBase
{
  private string? _lwlUsrLogin;
  private string? _lwlUrl;
  private string? _lwlMethod;
  private string? _lwlB2bPadrao;
  private string? _lwlMsg;
  private string? _lwlTabela;
  private string? _lwlChave;
  
  [Column("LWL_ID")]
  public int LwlId { get; set; }

  [Column("LWL_DTHR")]
  public DateTime LwlDthr { get; set; }

  [Column("LWL_USR_LOGIN"), StringLength(10)]
  public string? LwlUsrLogin
  {
    get => _lwlUsrLogin?.Trim();
    set => _lwlUsrLogin = Truncate(value, 10)?.Trim();
  }

  [Column("LWL_GR_SES_ID")]
  public int LwlGrSesId { get; set; }

  [Column("LWL_URL"), StringLength(200)]
  public string? LwlUrl
  {
    get => _lwlUrl?.Trim();
    set => _lwlUrl = Truncate(value, 200)?.Trim();
  }

  /// <remarks>
  /// POST, GET, PUT, DELETE
  /// </remarks>
  [Column("LWL_METHOD"), StringLength(10)]
  public string? LwlMethod
  {
    get => _lwlMethod?.Trim();
    // Truncated to 10 characters and trimmed; the casing of the method name is not changed.
    set => _lwlMethod = Truncate(value, 10)?.Trim();
  }

  [Column("LWL_NWA_ID_ENVIO")]
  public int LwlNwaIdEnvio { get; set; }
  
  [Column("LWL_NWA_ID_RETORNO")]
  public int LwlNwaIdRetorno { get; set; }

  [Column("LWL_B2B_PADRAO"), StringLength(10)]
  public string? LwlB2bPadrao
  {
    get => _lwlB2bPadrao?.Trim();
    set => _lwlB2bPadrao = Truncate(value, 10)?.Trim();
  }

  /// <summary>
  /// LWL_MSG has no StringLength attribute, so no length is declared to the model, but the setter
  /// still caps the text at 4000 characters.
  /// </summary>
  [Column("LWL_MSG")]
  public string? LwlMsg
  {
    get => _lwlMsg?.Trim();
    set => _lwlMsg = Truncate(value, 4000)?.Trim();
  }
  
  [Column("LWL_TABELA"), StringLength(50)]
  public string? LwlTabela
  {
    get => _lwlTabela?.Trim();
    set => _lwlTabela = Truncate(value, 50)?.Trim();
  }
  
  [Column("LWL_CHAVE"), StringLength(100)]
  public string? LwlChave
  {
    get => _lwlChave?.Trim();
    set => _lwlChave = Truncate(value, 100)?.Trim();
  }
}
