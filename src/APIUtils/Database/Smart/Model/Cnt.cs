/*
 * Maps the CNT table with a composite key of CntTipo and CntSerie. The 3-character cut on CntTipo
 * lives only in its setter, since no StringLength attribute is declared, and CntNum may be null.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace APIUtils.Database.Smart.Model;

[Table("CNT")]
[PrimaryKey(nameof(CntTipo), nameof(CntSerie))]
public class Cnt : ModelBase
{
    private string _cntTipo;

    [Column("CNT_TIPO")]
    public string CntTipo
    {
        get => _cntTipo?.Trim();
        set => _cntTipo = Truncate(value, 3)?.Trim();
    }

    [Column("CNT_SERIE")]
    public short CntSerie { get; set; }

    [Column("CNT_NUM")]
    public int? CntNum { get; set; }
}
