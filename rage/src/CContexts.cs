using System;

namespace rage
{
    // PURPOSE: Classifies the type of metadata element a context is attached to
    public enum ContextType { CONTEXT_TYPE_APPLICATION=4, CONTEXT_TYPE_FIELD=3, CONTEXT_TYPE_OBJECT_DEF=2, CONTEXT_TYPE_OBJECT=1, CONTEXT_TYPE_FILE=0 };

    // PURPOSE: An enum to describe possible states of a boolean value
    public enum TristateValue { TRISTATE_VALUE_UNSPECIFIED=2, TRISTATE_VALUE_TRUE=1, TRISTATE_VALUE_FALSE=0 }

    // PURPOSE: A function prototype to describe a message handler in the metadata compiler framework
    public delegate void MessageHandler(String msg, String context);
}
