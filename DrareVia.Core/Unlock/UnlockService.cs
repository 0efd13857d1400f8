/*
 * Decides which question groups are unlocked by asking a licence server about an unlock code and
 * keeping only its answer. The constructor checks the stored code at once and blocks until the
 * server answers or the 10-second timeout passes, so the unlock state is ready as soon as the
 * service exists. IsValidConfetti confirms a code and remembers the answer; ProcessConfetti then
 * stores that code and applies the answer; Relock clears both. Every path ends in Apply, which
 * replaces the unlocked group ids and the user together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Ralrevia;

namespace DrareVia.Core.Unlock
{
    /// <summary>
    /// A code ("confetti") unlocks only what the licence server at CONFETTI_URL confirms for it;
    /// what is unlocked is always the server's latest answer for the stored code.
    /// </summary>
    public class UnlockService : IUnlockService
    {
        private static readonly TimeSpan timeout = TimeSpan.FromSeconds(10);

        private IConfettiRepository confettiRepository;
        private IGroupRepository groupRepository;
        private ISettingsRepository settingsRepository;

        /// <summary>
        /// Starts empty, so nothing is unlocked until a confirmation succeeds.
        /// </summary>
        private int[] unlockedGroupIds = new int[0];
        private string confirmedConfetti;
        private Licence confirmedLicence;

        /// <summary>
        /// The licence server's answer for a code it confirms.
        /// </summary>
        private class Licence
        {
            public int[] GroupIds { get; set; }
            public string Email { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
        }

        public UnlockService(IConfettiRepository confettiRepository, IGroupRepository groupRepository, ISettingsRepository settingsRepository)
        {
            this.confettiRepository = confettiRepository;
            this.groupRepository = groupRepository;
            this.settingsRepository = settingsRepository;
            Task.Run(UpdateConfettiFromServerAsync).Wait();
        }

        public UnlockUser User { get; private set; }

        public bool IsAtLeastOneGroupUnlocked => unlockedGroupIds.Length > 0;

        public bool IsCurrentGroupUnlocked => IsGroupUnlocked(settingsRepository.GroupId);

        public bool IsGroupUnlocked(int groupId) => unlockedGroupIds.Contains(groupId);

        public bool IsValidConfetti(string confetti)
        {
            if (string.IsNullOrWhiteSpace(confetti))
            {
                return false;
            }
            // The code and its answer are kept even when the server refuses, so a refusal is
            // remembered as a null licence for that code.
            confirmedLicence = Task.Run(() => ConfirmAsync(confetti)).Result;
            confirmedConfetti = confetti;
            return confirmedLicence != null;
        }

        /// <summary>
        /// Keeps the code and unlocks what the server confirmed for it.
        /// </summary>
        public void ProcessConfetti(string confettiContainer)
        {
            // Reuses the answer from IsValidConfetti for the same code, so the server is not asked
            // twice. A refused code changes nothing, and any earlier unlock stays in force.
            var licence = confettiContainer == confirmedConfetti ? confirmedLicence : Task.Run(() => ConfirmAsync(confettiContainer)).Result;
            if (licence != null)
            {
                confettiRepository.Save(confettiContainer);
                Apply(licence);
            }
        }

        public async Task UpdateConfettiFromServerAsync()
        {
            var storedConfetti = confettiRepository.Load();
            // A blank stored code, as Relock leaves it, locks everything without a network call.
            // An unreachable server also locks everything, because ConfirmAsync then returns null.
            Apply(string.IsNullOrWhiteSpace(storedConfetti) ? null : await ConfirmAsync(storedConfetti));
        }

        public void Relock()
        {
            confettiRepository.Save(string.Empty);
            Apply(null);
        }

        private void Apply(Licence licence)
        {
            // A licence without group ids unlocks nothing but still fills in the user's details.
            unlockedGroupIds = licence?.GroupIds ?? new int[0];
            // Group names come from the group repository. Ids it does not know are skipped, so
            // GroupNames can be shorter than the list of unlocked ids.
            User = licence == null ? new UnlockUser() : new UnlockUser
            {
                Email = licence.Email ?? string.Empty,
                FirstName = licence.FirstName ?? string.Empty,
                LastName = licence.LastName ?? string.Empty,
                GroupNames = unlockedGroupIds.Select(id => groupRepository.GetGroupById(id)?.Name).Where(n => n != null).ToList()
            };
        }

        /// <summary>
        /// The server's licence for the code, or null when it refuses or cannot be reached.
        /// </summary>
        private static async Task<Licence> ConfirmAsync(string confetti)
        {
            try
            {
                // Each call builds a new client, limited by the shared 10-second timeout.
                using (var client = new HttpClient { Timeout = timeout })
                {
                    var content = new FormUrlEncodedContent(new Dictionary<string, string> { { "confetti", confetti } });
                    var response = await client.PostAsync(RalreviaHelper.TextConstants.CONFETTI_URL, content);
                    // Any status other than 200, including other success codes, counts as a
                    // refusal.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        return null;
                    }
                    return JsonConvert.DeserializeObject<Licence>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception)
            {
                // Timeouts, network failures and malformed JSON all end here and count as a
                // refusal.
                return null;
            }
        }
    }
}
