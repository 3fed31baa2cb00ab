// Part of the stand-in for the platform: the names of the compile attributes ({attribute '...'} pragmas) that the code generators look for.

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public static class CompileAttributes
    {
        /// <summary>Implicit attributes that PLCopenXML (part 002) leaves out of the export.</summary>
        public const string ATTRIBUTE_IGNORE_DUPLICATE = "ignore_duplicate";
        public const string ATTRIBUTE_LINK_ID = "linkid";

        /// <summary>A global variable list holding a library's parameters.</summary>
        public const string ATTRIBUTE_PARAMETERLIST = "parameterlist";

        /// <summary>A library's names are reached only with its namespace.</summary>
        public const string ATTRIBUTE_QUALIFIED_ACCESS_ONLY = "qualified_only";

        /// <summary>The CRC of a signature (a POU registered in the runtime).</summary>
        public const string ATTRIBUTE_SIGNATURE_CRC = "signature_crc";

        /// <summary>The program is not offered for the calls of a task.</summary>
        public const string ATTRIBUTE_HIDE_FROM_TASK_CONFIGURATION = "hide_for_taskconfiguration";

        /// <summary>The signature or variable is hidden from the user interface (input assistant, lists).</summary>
        public const string ATTRIBUTE_HIDE = "hide";

        /// <summary>The accessors of a property; the message of a library object (its object guid).</summary>
        public const string ATTRIBUTE_GET = "get";
        public const string ATTRIBUTE_SET = "set";
        public const string ATTRIBUTE_MESSAGE_GUID = "message_guid";

        /// <summary>A POU that a task calls each cycle (the task's implicit call).</summary>
        public const string ATTRIBUTE_TASKCYCLE = "taskcycle";

        /// <summary>The name under which the runtime knows a POU, where it differs from the POU's.</summary>
        public const string ATTRIBUTE_EXTERNAL_NAME = "external_name";

        /// <summary>Flags of a POU (a number).</summary>
        public const string ATTRIBUTE_POU_FLAG = "pou_flag";

        /// <summary>The POU is a C++ function outside (no return value pointer is passed).</summary>
        public const string ATTRIBUTE_CPPEXTERNAL = "cpp-external";
        /// <summary>How a property is monitored: 'variable' (through a watch variable) or 'call'.</summary>
        public const string ATTRIBUTE_MONITORING = "monitoring";
        /// <summary>The values of ATTRIBUTE_MONITORING.</summary>
        public const string ATTRIBUTEVALUE_CALL = "call";
        public const string ATTRIBUTEVALUE_VARIABLE = "variable";
        /// <summary>The POU is called like a C++ function (return value in registers).</summary>
        public const string ATTRIBUTE_CPPCOMPATIBLE = "cpp-compatible";
        /// <summary>A variable of a signature that is a property (its Get and Set are the sub-signatures __Get<name>, __Set<name>).</summary>
        public const string ATTRIBUTE_PROPERTY = "property";

        /// <summary>A method that is an SFC transition.</summary>
        public const string ATTRIBUTE_TRANSITION = "transition";
        /// <summary>The name of the object in the project tree, where it differs from the name in the declaration's header.</summary>
        public const string ATTRIBUTE_OBJECT_NAME = "object_name";
        /// <summary>Flags of the signature (a number).</summary>
        public const string ATTRIBUTE_SIGNATURE_FLAG = "signatureflag";
        /// <summary>The comment written with the declaration.</summary>
        public const string ATTRIBUTE_COMMENT = "comment";
        /// <summary>The documentation comment of the declaration.</summary>
        public const string ATTRIBUTE_DOCUCOMMENT = "docucomment";
        /// <summary>The POU is the implicit check of array bounds.</summary>
        public const string ATTRIBUTE_CHECK_BOUNDS = "checkbounds";
        /// <summary>The POU is the implicit check of DINT divisors.</summary>
        public const string ATTRIBUTE_CHECK_DIV_INT32 = "checkdivint32";
        /// <summary>The POU is the implicit check of LINT divisors.</summary>
        public const string ATTRIBUTE_CHECK_DIV_INT64 = "checkdivint64";
        /// <summary>The POU is the implicit check of REAL divisors.</summary>
        public const string ATTRIBUTE_CHECK_DIV_REAL32 = "checkdivreal32";
        /// <summary>The POU is the implicit check of LREAL divisors.</summary>
        public const string ATTRIBUTE_CHECK_DIV_REAL64 = "checkdivreal64";
        /// <summary>The POU is the implicit check of pointers.</summary>
        public const string ATTRIBUTE_CHECK_POINTER = "checkpointer";
        /// <summary>The POU is the implicit check of signed subranges.</summary>
        public const string ATTRIBUTE_CHECK_RANGE_SIGNED = "checkrangesigned";
        /// <summary>The POU is the implicit check of unsigned subranges.</summary>
        public const string ATTRIBUTE_CHECK_RANGE_UNSIGNED = "checkrangeunsigned";
        /// <summary>Code that the compiler generates implicitly (hidden from the input assistant).</summary>
        public const string ATTRIBUTE_IMPLICIT_CODE = "implicit_code";
        /// <summary>The signature is shown in the input assistant although it would be hidden.</summary>
        public const string ATTRIBUTE_SHOW = "show";
        /// <summary>The variables of a global variable list are reached only with the list's name as prefix.</summary>
        public const string ATTRIBUTE_QUALIFIED_ONLY = "qualified_only";
        /// <summary>The slot in which a global variable list is initialized (the data server, part 005).</summary>
        public const string ATTRIBUTE_GLOBAL_INIT_SLOT = "global_init_slot";
        /// <summary>No implicit checks in the POU.</summary>
        public const string ATTRIBUTE_NO_CHECK = "no_check";

        // The attributes the visualization code generation (part 073) writes.
        public const string ATTRIBUTE_NO_COPY = "no_copy";
        public const string ATTRIBUTE_INIT_ON_ONLCHANGE = "init_on_onlchange";
        public const string ATTRIBUTE_BLOBINITCONST = "blobinitconst";
        public const string ATTRIBUTE_BLOBINITCONST_ONLINECHANGESUPPORT = "blobinitconst_onlinechangesupport";
        public const string ATTRIBUTE_CHECKSUPERGLOBAL = "checksuperglobal";
        public const string ATTRIBUTE_USESINSTANCELAZIES = "usesinstancelazies";
        public const string ATTRIBUTE_LINK_ALWAYS = "linkalways";
    }
}
