namespace torsaNex.SystemLibrary
{
    public static class SharedEnums
    {
        // 0 is the reset value; HONEST answers are the hostile ones
        public enum Attitude
        {
            STATEMENT = 1,
            SUSPICIOUS = 2,
            HONEST = 3
        }

        // Indexes of dlSystem's question lists
        public enum PedQuestions
        {
            /// <summary>
            /// Zero-based, unlike the other enums in this file, because the values index lists.
            /// </summary>
            WHATS_GOING_ON,
            WHY_ARE_YOU_HERE,
            NEED_HELP
        }

        // 0 is no injury
        public enum VisualInjury
        {
            EYE = 1,
            SCRATCH = 2,
            NOSE = 3
        }

        // Keys of DisplayKeyAlert's messages
        public enum KeyAlerts
        {
            /// <summary>
            /// Values match DisplayKeyAlert's message keys; its keys 2 and 4 have no member here.
            /// </summary>
            TALK = 1,
            ENTER = 3
        }
    }
}
