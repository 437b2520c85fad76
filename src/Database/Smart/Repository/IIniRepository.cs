/*
 * Contract for asynchronously looking up one Ini entity by section and key.
 */
using APIUtils.Database.Smart.Model;

namespace APIUtils.Database.Smart.Repository;

public interface IIniRepository
{
    public Task<Ini> FindBySectionAndKey(string section, string key);
}
