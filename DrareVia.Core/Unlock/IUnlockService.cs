/*
 * Validates and processes confetti and refreshes it from a server. It answers whether a group is
 * unlocked, by id, for the current group, or for any group.
 */
using System.Threading.Tasks;

namespace DrareVia.Core.Unlock
{
    public interface IUnlockService
    {
        bool IsValidConfetti(string confetti);
        void ProcessConfetti(string confettiContainer);

        Task UpdateConfettiFromServerAsync();

        bool IsGroupUnlocked(int groupId);
        void Relock();

        bool IsAtLeastOneGroupUnlocked { get; }
        bool IsCurrentGroupUnlocked { get; }

        UnlockUser User { get; }
    }
}
