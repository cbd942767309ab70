using System.Threading;
using System.Threading.Tasks;

namespace WeldeFen.Incoming;

/// <summary>
/// Клиент списка «Кто принимает онлайн-заказы».
/// Каждый ответ сервера — снимок текущего состояния.
/// </summary>
public interface IOrderAcceptorsApi
{
    /// <summary>Текущий снимок.</summary>
    Task<AcceptorsSnapshot> GetAsync(string locationId, CancellationToken ct = default);

    /// <summary>Включить/выключить приём заказов для себя на этом устройстве.</summary>
    Task<AcceptorsSnapshot> SetAsync(string locationId, bool on, string deviceId,
        CancellationToken ct = default);

    /// <summary>Пульс экрана заказов: подтверждает, что приём на устройстве ещё активен.</summary>
    Task<AcceptorsSnapshot> PulseAsync(string locationId, string deviceId,
        CancellationToken ct = default);
}
