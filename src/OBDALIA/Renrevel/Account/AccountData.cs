/*
 * Holds account data: a settable Email and a set of completed tutorial step names that is created
 * on first use and marked to be skipped by the JSON serializer.
 */
using JsonFx.Json;
using System.Collections.Generic;
using OBDALIA.Serialization;

namespace OBDALIA.Renrevel.Account
{
    public class AccountData
    {
        protected HashSet<string> _tutorialSteps;

        public AccountData()
        {
        }

        public string Email
        {
            get;
            set;
        }

        [JsonIgnore]
        public HashSet<string> TutorialSteps
        {
            // Creates the set lazily, so this getter and the two helpers below never see null.
            // Adding a step that is already present leaves the set unchanged.
            get
            {
                if (_tutorialSteps == null)
                {
                    _tutorialSteps = new HashSet<string>();
                }

                return _tutorialSteps;
            }
        }

        public bool HasCompletedTutorialStep(string step)
        {
            return TutorialSteps.Contains(step);
        }

        public void AddCompletedTutorialStep(string step)
        {
            TutorialSteps.Add(step);
        }
    }
}
