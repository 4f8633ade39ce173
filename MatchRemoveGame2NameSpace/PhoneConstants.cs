namespace MatchRemoveGame2NameSpace
{
    /// <summary>
    /// Values of stored states that screens compare against.
    /// </summary>
    class PhoneConstants
    {
        /// <summary>
        /// fb_like once the social follow is done (1 while it is started).
        /// </summary>
        public const int FB_SUCCESSED = 2;
        /// <summary>
        /// Unlocked levels at which the social offer counts as done.
        /// </summary>
        public const int MAX_UNLOCKED_LEVELS = 100;
    }
}
