/*
 * Marks the MaxDb implementation of IApsRepository; it adds no members.
 */
using APIUtils.Database.Smart.Repository.Interface;

namespace APIUtils.Database.Smart.Repository.MaxDb.Interface;

public interface IApsMaxDbRepository : IApsRepository
{
}
