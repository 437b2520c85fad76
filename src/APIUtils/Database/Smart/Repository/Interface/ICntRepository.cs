/*
 * Contract producing the next integer for a counter type; the series defaults to zero.
 */
namespace APIUtils.Database.Smart.Repository.Interface;

public interface ICntRepository
{
    Task<int> GenerateNext(string cntTipo, short cntSerie = 0);
}
