/*
 * Contract for producing the next int for a type string and a short series.
 */
namespace APIUtils.Database.Smart.Repository;

public interface ICntRepository
{
    Task<int> GenerateNext(string cntTipo, short cntSerie);
}
