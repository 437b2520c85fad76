/*
 * Maps the CFG table with CFG_EMP, exposed as Empresa, as its single primary key. Empresa is cut
 * to 40 characters and Cnpj to 15, and each is trimmed when stored and when read.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace APIUtils.Database.Smart.Model;

[Table("CFG")]
[PrimaryKey(nameof(Empresa))]
public class Cfg : ModelBase
{
    private string _cfgEmp;
    private string _cfgCgc;
    
    [Column("CFG_EMP")]
    [System.ComponentModel.DataAnnotations.StringLength(40)]
    public string Empresa
    {
        get => _cfgEmp?.Trim();
        set => _cfgEmp = Truncate(value, 40)?.Trim();
    }
    
    [Column("CFG_CGC")]
    [System.ComponentModel.DataAnnotations.StringLength(15)]
    public string Cnpj
    {
        get => _cfgCgc?.Trim();
        set => _cfgCgc = Truncate(value, 15)?.Trim();
    }
}
