/*
 * Contract for fetching one Ini record by section and key.
 */
using APIUtils.Database.Smart.Model;

namespace APIUtils.Database.Smart.Repository.Interface;

public interface IIniRepository
{
    Task<Ini> FindBySectionAndKey(string section, string key);
}
