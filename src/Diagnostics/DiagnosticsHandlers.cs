/*
 * Supplies assertion callbacks. FilterAssertion shows a synchronous native alert with the message
 * and stack, and returns whether the user chose to break. FailAssertion aborts by throwing. Each
 * assertion site is keyed by the file and line of its first stack frame, and a static set holds
 * the sites marked "Ignore always" for the rest of the process.
 */
namespace Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;

    #region Auxiliary classes
    /**
     * @brief Helpful provider of implementation of exemplary callback functions used in Diagnostics static class
     */
    public static class DiagnosticsHandlers
    {
        /// <summary>
        /// Identifies a site by its first frame only, so assertions raised from the same file and
        /// line compare equal even when reached through different call paths.
        /// </summary>
        private class AssertionIdentifier
        {
            public string fileName;
            public int lineNumber;

            public AssertionIdentifier(IEnumerable<StackFrame> stack)
            {
                // Only the first element is read before breaking, so an empty stack leaves
                // lineNumber at 0 and fileName null.
                foreach(var stackFrame in stack)
                {
                    fileName = stackFrame.GetFileName();
                    lineNumber = stackFrame.GetFileLineNumber();
                    break;
                }

                // Normalized to empty so that hashing and the empty-name check in FilterAssertion
                // never meet null.
                if(fileName == null)
                    fileName = string.Empty;
            }

            public override int GetHashCode()
            {
                return fileName.GetHashCode() ^ lineNumber;
            }

            public override bool Equals(object obj)
            {
                if(obj != null)
                {
                    var ai = (AssertionIdentifier) obj;
                    return (fileName == ai.fileName) && (lineNumber == ai.lineNumber);
                }

                return false;
            }
        }
        #endregion

        #region Internal implementation

        /// <summary>
        /// Grows only through the "Ignore always" choice and is never cleared, so an ignored site
        /// stays silent until the process ends.
        /// </summary>
        private static HashSet<AssertionIdentifier> _ignoredAssertions = new HashSet<AssertionIdentifier>();

        /**
         * @brief Shows an alert that lets the user break on, ignore or always ignore the assertion.
         * Returns true only when the user chooses to break.
         */
        public static bool FilterAssertion(string message, IEnumerable<StackFrame> stack)
        {
            var aid = new AssertionIdentifier(stack);

            // A site already in the set returns false without showing any alert.
            if(!_ignoredAssertions.Contains(aid))
            {
                const string breakButtonID = "Break";
                const string ignoreButtonID = "Ignore";
                const string ignoreAlwaysButtonID = "Ignore always";

                const int breakIndex = 0;
                const int ignoreIndex = 1;
                const int ignoreAlwaysIndex = 2;

                var result = -1;

                // Without a file name the third button is not offered, so such sites can only be
                // broken on or ignored once.
                if(aid.fileName == string.Empty)
                {
                    result = Zenmetor.NativeMessage.ShowAlertSync("Assertion!",
                                                             GetMessageText(message, stack),
                                                             new string[] { breakButtonID, ignoreButtonID });
                }
                else
                {
                    result = Zenmetor.NativeMessage.ShowAlertSync("Assertion!",
                                                             GetMessageText(message, stack),
                                                             new string[] { breakButtonID, ignoreButtonID, ignoreAlwaysButtonID });
                }

                // The alert returns the index of the chosen button, which matches its position in
                // the array. Any other value falls to default and is treated as Ignore.
                switch(result)
                {
                    case breakIndex:
                        return true;

                    case ignoreAlwaysIndex:
                        _ignoredAssertions.Add(aid);
                        return false;

                    case ignoreIndex:
                        return false;

                    default:
                        return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the alert body. A non-empty message comes first, followed by a blank line, then
        /// one line per frame in the form "-Type.Method (at file:line)".
        /// </summary>
        private static string GetMessageText(string message, IEnumerable<StackFrame> stack)
        {
            var sb = new StringBuilder();

            if((message != null) && (message.Length > 0))
            {
                sb.Append(message);
                sb.Append("\n\n");
            }

            foreach(var sf in stack)
            {
                var mb = sf.GetMethod();

                sb.AppendFormat("-{0}.{1} (at {2}:{3})\n", mb.DeclaringType, mb.Name, sf.GetFileName(), sf.GetFileLineNumber());
            }

            return sb.ToString();
        }
        #endregion

        #region Auxiliary callbacks
        /**
         * @brief Abort implemented by means of raising managed exception
         */
        public static void FailAssertion()
        {
            // Ends in a thrown managed exception, so the caller's stack unwinds unless something
            // catches it.
            Zenmetor.Diagnostics.Internal.NativeAPI.Zenmetor_Diagnostics_Abort();
        }
        #endregion
    }
}
