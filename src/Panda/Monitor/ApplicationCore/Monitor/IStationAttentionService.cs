/*
 * Adds or cancels a user's attention on a device. Each call reports success as a bool.
 */
namespace Panda.Monitor.ApplicationCore;

public interface IStationAttentionService
{
    Task<bool> AddAttention(int userId, string deviceCode);
    Task<bool> CancelAttention(int userId, string deviceCode);
}
