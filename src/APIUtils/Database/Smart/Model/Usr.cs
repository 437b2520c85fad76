using APIUtils.CryptoUtils;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace APIUtils.Database.Smart.Model;

/// <remarks>
/// Tabela de usuários.
/// </remarks>
[Table("USR")]
[PrimaryKey(nameof(UsrLogin))]
public class Usr: ModelBase
{
  private string? _usrLogin;
  private string? _usrNome;
  private string? _usrGrp;
  private string? _usrStrCod;
  private string? _usrStatus;
  private string? _usrSenha;
  private string? _usrSenhaHash;
  private string? _usrIndSenhaExpira;

  /// <summary>
  /// Login do usuário
  /// </summary>
  [Column("USR_LOGIN"), StringLength(10)]
  public string? UsrLogin
  { 
    // This is the key, with the same 10-character limit as GrUsrLogin, GrwUsrLogin and
    // LwlUsrLogin. A login from any of those fits here unchanged.
    get => _usrLogin?.Trim();
    set => _usrLogin = Truncate(value, 10)?.Trim();
  }

  /// <remarks>
  /// PSV
  /// </remarks>
  [Column("USR_PSV")]
  public int? UsrPsv { get; set; }
  
  /// <summary>
  /// A short holds at most 32767, and being non-nullable, an unset code is written as 0.
  /// </summary>
  [Column("USR_COD")]
  public short UsrCod { get; set; }
  
  /// <summary>
  /// Nome por extenso do usuário
  /// </summary>
  [Column("USR_NOME"), StringLength(20)]
  public string? UsrNome
  {
    get => _usrNome?.Trim();
    set => _usrNome = Truncate(value, 20)?.Trim();
  }

  /// <remarks>
  /// Grupo de acesso do usuário
  /// </remarks>
  [Column("USR_GRP"), StringLength(3)]
  public string? UsrGrp
  { 
    get => _usrGrp?.Trim();
    set => _usrGrp = Truncate(value, 3)?.Trim();
  }

  /// <remarks>
  /// Estrutura padrão do usuário
  /// </remarks>
  [Column("USR_STR_COD"), StringLength(3)]
  public string? UsrStrCod
  {
    get => _usrStrCod?.Trim();
    set => _usrStrCod = Truncate(value, 3)?.Trim();
  }

  /// <summary>
  /// Status do usuário
  /// </summary>
  [Column("USR_STATUS"), StringLength(1)]
  public string? UsrStatus
  { 
    get => _usrStatus?.Trim();
    set => _usrStatus = Truncate(value, 1)?.Trim();
  }

  /// <summary>
  /// Senha de acesso ao sistema gerencial
  /// </summary>
  [Column("USR_SENHA"), StringLength(30)]
  public string? UsrSenha
  { 
    // Surrounding spaces are removed on set and on get, and only 30 characters are kept. Any value
    // compared with this one must be trimmed and cut the same way to match.
    get => _usrSenha?.Trim();
    set => _usrSenha = Truncate(value, 30)?.Trim();
  }

  [Column("USR_SENHA_HASH"), StringLength(255)]
  public string? UsrSenhaHash
  { 
    // Trimmed and cut like the other columns. A hash longer than 255 characters would no longer
    // match what was produced.
    get => _usrSenhaHash?.Trim();
    set => _usrSenhaHash = Truncate(value, 255)?.Trim();
  }

  [Column("USR_IND_SENHA_EXPIRA"), StringLength(1)]
  public string? UsrIndSenhaExpira
  { 
    // Only the first character of the given text is stored.
    get => _usrIndSenhaExpira?.Trim();
    set => _usrIndSenhaExpira = Truncate(value, 1)?.Trim();
  }
  
  [Column("USR_DT_ALTER_SENHA")]
  public DateTime? UsrDtAlterSenha { get; set; }
  
}
