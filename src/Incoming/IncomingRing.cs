using System.Collections.Generic;
using System.Linq;
using Garvora.Orders.Logic;

namespace WeldeFen.Incoming
{
    /// <summary>Какие входящие ещё не показывали сотруднику, и что должно звенеть прямо сейчас.</summary>
    /// <remarks>
    /// <para>Пока <see cref="MarkSeen"/> не вызван, заказ считается непоказанным и
    /// <c>Unseen</c> возвращает его при каждом опросе.</para>
    /// <para>Пропал из списка звонящих и вернулся — звенит снова, как новый.</para>
    /// </remarks>
    public sealed class IncomingRing
    {
        readonly HashSet<string> _seen = new(System.StringComparer.Ordinal);
        HashSet<string> _ringing = new(System.StringComparer.Ordinal);

        /// <summary>Заказы, которые звонят на устройстве и ещё не были показаны.</summary>
        public IReadOnlyCollection<string> Unseen =>
            new List<string>(_ringing.Where(id => !_seen.Contains(id)));

        /// <summary>Запомнить опрос; вернуть то, что теперь зазвонило.</summary>
        public IReadOnlyList<string> Update(IEnumerable<string> ringingNow)
        {
            var now = new HashSet<string>(ringingNow, System.StringComparer.Ordinal);
            // Only ids that were not ringing on the previous poll and are not marked seen count as
            // newly ringing. Duplicates in the input collapse into one.
            var newlyRinging = now.Where(id => !_ringing.Contains(id) && !_seen.Contains(id)).ToList();

            // The set is replaced, not merged, so an id missing from this poll stops ringing at
            // once.
            _ringing = now;

            // Забываем увиденные заказы, которые больше не звонят.
            _seen.IntersectWith(now);

            return newlyRinging;
        }

        /// <summary>Сотрудник увидел заказ. Без этого <c>Unseen</c> вернёт его снова.</summary>
        public void MarkSeen(string orderId) => _seen.Add(orderId);

        /// <summary>Нужно ли сейчас повторить звуковой сигнал (нужно принять).</summary>
        public bool ShouldRepeat(IncomingSoundMode mode) => mode == IncomingSoundMode.Repeat && Unseen.Count > 0;

        /// <summary>
        /// After Clear, the next Update reports every ringing order as new.
        /// </summary>
        public void Clear()
        {
            _seen.Clear();
            _ringing.Clear();
        }
    }
}
