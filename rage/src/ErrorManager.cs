using System;
using System.Collections;

namespace rage
{
    /// <summary>
    /// ContextDescriptor - records the type and full name of the object currently being processed.
    /// </summary>
    public class ContextDescriptor
    {
        public ContextType Type;
        public string Name;

        /// <summary>
        /// Stores the type and name as given; neither is checked for null.
        /// </summary>
        public ContextDescriptor(ContextType type, string name)
        {
            Type = type;
            Name = name;
        }
    }

	/// <summary>
	/// CErrorManager - simple error management service to collect warning/
	///		error messages from the framework and log them in one place.
	/// </summary>
	public class CErrorManager
	{
		// Implementation details
		private int m_NumErrors;					// Number of errors so far
		private int m_NumWarnings;					// Number of warnings
		private int m_NumObjects;					// Number of objects that compiled ok

        int m_NumExceptions;
        public int GetNumExceptions() { return m_NumExceptions; }
        
		// A context descriptor stack - it records the current 'context' which errors are
		//	being recorded in.
		private ArrayList m_ContextStack;

		private bool m_IsOutputXml;					// Should we output xml

        public void IncrementNumberOfObjectsCompiled()
        {
            // Counts objects that compiled successfully, separate from the error and warning
            // tallies.
            ++m_NumObjects;
        }

        public int GetNumErrors()
        {
          return m_NumErrors;
        }
        public int GetNumWarnings()
        {
          return m_NumWarnings;
        }
        public int GetNumObjects()
        {
          return m_NumObjects;
        }

        /// <summary>
        /// pushes the supplied context onto the context stack
        /// </summary>
        /// <param name="type">the type of the context</param>
        /// <param name="name">the full name of the object being defined</param>
        public void PushContext(ContextType type, string name)
        {
            ContextDescriptor context = null;
            context = new ContextDescriptor(type, name);
            // The stack is an ArrayList whose last element is the innermost context.
            m_ContextStack.Add(context);
        }

        /// <summary>
        /// pops the current context off the stack
        /// </summary>
        public void PopContext()
        {
            // Removes the most recent push. Calling this with an empty stack throws, so each pop
            // must pair with an earlier PushContext.
            m_ContextStack.RemoveAt(m_ContextStack.Count - 1);
        }
        

        /// <summary>
        /// The new manager becomes the shared instance that GetErrorManager returns.
        /// </summary>
        public CErrorManager(bool outputXml)
        {
            m_IsOutputXml = outputXml;
            m_ContextStack = new ArrayList();
            sm_Instance = this;
        }

        public void HandleError(string message)
        {
            ++m_NumErrors;
            string context = GetContext();
            raise_OnErrorMessage(message, context);
            Output("Error", message, context);
        }

        public void HandleWarning(string message)
        {
            ++m_NumWarnings;
            string context = GetContext();
            raise_OnWarningMessage(message, context);
            Output("Warning", message, context);
        }

        public void HandleException(Exception exception)
        {
            ++m_NumExceptions;
            string context = GetContext();
            raise_OnExceptionMessage(exception.Message, context);
            Output("Exception", exception.Message, context);
        }

        /// <summary>
        /// Names the stacked contexts, outermost first, for example "object Car1, field Speed".
        /// </summary>
        private string GetContext()
        {
            string[] names = new string[m_ContextStack.Count];
            for (int index = 0; index < m_ContextStack.Count; ++index)
            {
                ContextDescriptor context = (ContextDescriptor)m_ContextStack[index];
                names[index] = context.Type.ToString().Substring("CONTEXT_TYPE_".Length).ToLower().Replace('_', ' ') + " " + context.Name;
            }
            return String.Join(", ", names);
        }

        private void Output(string kind, string message, string context)
        {
            if (m_IsOutputXml)
            {
                Console.WriteLine(new System.Xml.Linq.XElement(kind, new System.Xml.Linq.XAttribute("context", context), message));
            }
            else
            {
                Console.WriteLine(context.Length > 0 ? "{0}: {1} ({2})" : "{0}: {1}", kind, message, context);
            }
        }

        // singleton access
        private static CErrorManager sm_Instance = null;
        /// <summary>
        /// Returns the shared instance as stored; callers dereference it directly, so it must be
        /// assigned before any error is reported.
        /// </summary>
        public static CErrorManager GetErrorManager()
        {
            return sm_Instance;
        }

        // average/largest object size recording
        public void RecordObjectSize(String objectName, System.UInt32 size)
        {

            // Count is bumped first so the division below never divides by zero.
            m_AverageCount += 1;
            // Running mean in integer arithmetic: each step truncates, so after sizes 10 then 15
            // the average is (10*1+15)/2 = 12, not 12.5. The product can wrap past UInt32 range
            // for large totals.
            m_AverageObjectSize = (m_AverageObjectSize * (m_AverageCount - 1) + size) / m_AverageCount;

            // Strict comparison keeps the first object recorded at a given largest size; a later
            // tie does not replace the name.
            if (size > m_LargestObjectSize)
            {
                m_LargestObjectSize = size;
                m_LargestObjectName = objectName;
            }
            
        }

        private System.UInt32 m_AverageObjectSize;
        private System.UInt32 m_AverageCount;

        private System.UInt32 m_LargestObjectSize;
        private System.String m_LargestObjectName;

        public event MessageHandler OnErrorMessage;
        protected void raise_OnErrorMessage(string msg, string context)
        {
            // Raising a C# event with no subscribers would throw, so the null check makes an
            // unhandled message a no-op.
            if (OnErrorMessage != null)
            {
                OnErrorMessage(msg, context);
            }
        }
        public event MessageHandler OnWarningMessage;
        protected void raise_OnWarningMessage(string msg, string context)
        {
            if (OnWarningMessage != null)
            {
                OnWarningMessage(msg, context);
            }
        }
        public event MessageHandler OnExceptionMessage;
        protected void raise_OnExceptionMessage(string msg, string context)
        {
            if (OnExceptionMessage != null)
            {
                OnExceptionMessage(msg, context);
            }
        }
        public event MessageHandler OnInformationMessage;
        protected void raise_OnInformationMessage(string msg, string context)
        {
            if (OnInformationMessage != null)
            {
                OnInformationMessage(msg, context);
            }
        }

	}
}
