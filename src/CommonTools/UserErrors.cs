using System.Collections.Generic;

namespace IXVEVO.CommonTools.CSI
{
    /// <summary>
    /// The stack of errors shown to the user, localized through the string lookup when read.
    /// The texts are under the keys strUserErrorTitle_&lt;UserError&gt; and strUserError_&lt;UserError&gt;.
    /// </summary>
    public class UserErrors : IUserErrors
    {
        private readonly object m_lock = new object();
        private readonly IStringLookup m_stringLookup;
        private readonly List<KeyValuePair<UserError, string>> m_errors = new List<KeyValuePair<UserError, string>>();

        /// <summary>
        /// UserErrors constructor.
        /// </summary>
        public UserErrors(IStringLookup stringLookup)
        {
            m_stringLookup = stringLookup;
        }

        /// <summary>
        /// True when an error was set since the last ClearErrors.
        /// </summary>
        public bool IsUserErrorPresent
        {
            get
            {
                lock (m_lock)
                {
                    return m_errors.Count > 0;
                }
            }
        }

        /// <summary>
        /// Pushes an error without detail.
        /// </summary>
        public void SetError(UserError error)
        {
            SetError(error, string.Empty);
        }

        /// <summary>
        /// Pushes an error with a detail: a string key, a message, or empty.
        /// </summary>
        public void SetError(UserError error, string detail)
        {
            lock (m_lock)
            {
                m_errors.Add(new KeyValuePair<UserError, string>(error, detail ?? string.Empty));
            }
        }

        /// <summary>
        /// Removes all errors.
        /// </summary>
        public void ClearErrors()
        {
            lock (m_lock)
            {
                m_errors.Clear();
            }
        }

        /// <summary>
        /// The title of the first (primary) error, or "" when there is none.
        /// </summary>
        public string GetErrorTitle()
        {
            lock (m_lock)
            {
                return m_errors.Count > 0 ? Localize("strUserErrorTitle_" + m_errors[0].Key) : string.Empty;
            }
        }

        /// <summary>
        /// The messages of the errors in the order they were set, the latest last,
        /// each followed by its detail text when it has one.
        /// </summary>
        public List<string> GetErrorStrings()
        {
            List<string> strings = new List<string>();
            lock (m_lock)
            {
                foreach (KeyValuePair<UserError, string> error in m_errors)
                {
                    string message = Localize("strUserError_" + error.Key);
                    strings.Add(error.Value.Length > 0 ? message + " " + Localize(error.Value) : message);
                }
            }
            return strings;
        }

        /// <summary>
        /// The string of the key, or the text itself when it is not a key.
        /// </summary>
        private string Localize(string keyOrText)
        {
            return m_stringLookup.GetString(keyOrText) ?? keyOrText;
        }
    }
}
