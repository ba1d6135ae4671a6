/*
 * Contracts for a keyed cache that is read back generically by type, and for a database upgrade
 * step.
 */
namespace Panda.Monitor.ApplicationCore;

public interface ICacheService
{
    T Get<T>(string key);
    void Set(string key, object value);
}

public interface IDbUpdateService
{
    void DataBaseUpgrade();
}
