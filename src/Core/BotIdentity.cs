using System;

using ALDENO.Types;

namespace ALDENO.Core
{
    /// <summary>
    /// Identity of the running bot instance, set once at startup.
    /// </summary>
    public static class BotIdentity
    {
        private static BotType? _type;
        /// <summary>
        /// Throws until Initialize has run, so reading the identity before startup fails loudly
        /// instead of using a default.
        /// </summary>
        public static BotType Type
            => _type ?? throw new InvalidOperationException("BotIdentity is not initialized.");
        public static string Name => Type.ToString();

        public static void Initialize(BotType type)
        {
            _type = type;
        }
    }
}
