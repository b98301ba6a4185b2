/*
 * Static helper whose TestUtilities method returns its input string unchanged.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace GeneralUtilitiesNS
{
    public static class TestUtilitiesClass
    {
        public static string TestUtilities(string input)
        {
            return input;
        }
    }
}
