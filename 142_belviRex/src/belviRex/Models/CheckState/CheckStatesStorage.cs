/*
 * Holds the list of configuration check-state snapshots; the constructor starts it empty rather
 * than null.
 */
using System.Collections.Generic;

namespace belviRex.Models.CheckState
{
    public class CheckStatesStorage
    {
        public CheckStatesStorage()
        {
            ConfigurationCheckStates = new List<ConfigurationCheckState>();
        }

        public List<ConfigurationCheckState> ConfigurationCheckStates { get; set; }
    }
}
