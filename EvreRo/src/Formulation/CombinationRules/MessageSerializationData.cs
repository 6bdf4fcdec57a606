/*
 * Holds combination-rule message settings: a list of MessageLevel entries, each pairing a
 * preference level with message text, plus a flag saying whether messages are active.
 * ConvertLegacyCombinationsFile fills these from legacy XML. The parameterless constructors and
 * public setters let XmlSerializer fill them from CombinationRules.xml.
 */
using System;
using System.Collections.Generic;

namespace EvreRo.Formulation.CombinationRules
{
    [Serializable]
    public class MessageLevel
    {
        public int PreferenceLevel { get; set; }
        public string Message { get; set; }

        public MessageLevel()
        {
        }

        public MessageLevel(int preferenceLevel, string message)
        {
            PreferenceLevel = preferenceLevel;
            Message = message;
        }
    }

    [Serializable]
    public class MessageSerializationData
    {
        private List<MessageLevel> _messageLevels;

        private bool _messagesActive;

        public MessageSerializationData()
        {
  
        }

        public MessageSerializationData(List<MessageLevel> messageLevels, bool messagesActive)
        {
            _messageLevels = messageLevels;
            _messagesActive = messagesActive;
        }

        public List<MessageLevel> MessageLevels
        {
            get
            {
                return _messageLevels;
            }
            set
            {
                _messageLevels = value;
            }
        }
        public bool MessagesActive
        {
            get
            {
                return _messagesActive;
            }
            set
            {
                _messagesActive = value;
            }
        }

        public override string ToString()
        {
            return _messageLevels + "|" + _messagesActive;
        }

        /// <summary>
        /// Equal only when the MessagesActive flags match and object.Equals holds for the two
        /// lists. Because List&lt;T&gt; does not override Equals, this means the same list instance
        /// or both null.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as MessageSerializationData;
            return other != null && (Equals(MessageLevels, other.MessageLevels) && MessagesActive == other.MessagesActive);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
