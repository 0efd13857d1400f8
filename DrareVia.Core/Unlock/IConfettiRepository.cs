/*
 * Saves and loads one confetti string.
 */
using System;
namespace DrareVia.Core.Unlock
{
    public interface IConfettiRepository
    {
        void Save(String confetti);

        String Load();
    }
}
