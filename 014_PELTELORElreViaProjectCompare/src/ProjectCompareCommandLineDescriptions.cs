namespace PELTELOR.ElreVia.ProjectCompare
{
    using PELTELOR.ElreVia.ProjectCompare.Properties;
    using PELTELOR.ElreVia.Core.Commands;
    using PELTELOR.ElreVia.Core.Components;

    /// <summary>
    /// Class describing command line switches.
    /// </summary>
    [TypeGuidAttribute("E76A0CDD-F3D0-4826-8B60-94DDA7EFBC06")]
    class ProjectCompareSwitchCompare : ICommandLineSwitchDescription
    {
        /// <summary>
        /// Ignored.
        /// </summary>
        public bool Unique
        {
            get
            {
                // Every switch and option in this file returns false here.
                return false;
            }
        }

        /// <summary>
        /// Gets the name of the command line switch: compare.
        /// </summary>
        public string CmdName
        {
            get
            {
                // This name must equal the string the handler passes to HasSwitch and
                // ContainsSwitch. If only one side is renamed, the compare never runs.
                return "compare";
            }
        }

        /// <summary>
        /// Gets the description of the command line switch in the current UI language.
        /// </summary>
        public string CmdDescription
        {
            get
            {
                // The text comes from resources, so it follows the UI culture at the time it is
                // read.
                return Resources.ProjectCompareSwitchCompare_Description;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this command line switch must be present when using projectcompare command line compare.
        /// </summary>
        public bool Mandatory
        {
            get
            {
                // Not mandatory, because the switch is optional. Without it the handler opens
                // nothing and compares nothing.
                return false;
            }
        }

        /// <summary>
        /// Gets the command name this command is an alias for, if this is an alias.
        /// </summary>
        public string AliasFor
        {
            get
            {
                // An empty string means this switch is not an alias for another command.
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Class describing command line options.
    /// </summary>
    [TypeGuidAttribute("FB9A182B-82FB-4C4A-BCA1-8159DBC913FE")]
    class ProjectCompareOptionIgnoreWhitespace : ICommandLineOptionDescription
    {
        /// <summary>
        /// Ignored.
        /// </summary>
        public bool Unique
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the name of the command line option: ignorewhitespace.
        /// </summary>
        public string CmdName
        {
            get
            {
                // This name must equal the string the handler passes to GetOption. Otherwise the
                // option is never found and the handler falls back to "false".
                return "ignorewhitespace";
            }
        }

        /// <summary>
        /// Gets the description of the command line option in the current UI language.
        /// </summary>
        public string CmdDescription
        {
            get
            {
                return Resources.ProjectCompareOptionIgnoreWhitespace_Description;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this command line option must be present when using projectcompare command line compare.
        /// </summary>
        public bool Mandatory
        {
            get
            {
                // Optional, because the handler uses "false" when GetOption returns null.
                return false;
            }
        }

        /// <summary>
        /// Gets the command name this command is an alias for, if this is an alias.
        /// </summary>
        public string AliasFor
        {
            get
            {
                // An empty string means this option is not an alias.
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the value this command will assume when the user does not provide a value at the command line.
        /// </summary>
        public string DefaultValue
        {
            get
            {
                // No default is supplied here. An absent option is turned into "false" by the
                // handler, not by this description.
                return string.Empty;
            }
        }

        /// <summary>
        /// Has no effect, this option does not support a default value.
        /// </summary>
        /// <param name="value">Value.</param>
        public void Check(string value)
        {
            // do nothing
        }
    }

    /// <summary>
    /// Class describing command line options.
    /// </summary>
    [TypeGuidAttribute("81C7AC16-8845-43BD-A540-8496401B50E0")]
    class ProjectCompareOptionIgnorecomments : ICommandLineOptionDescription
    {
        /// <summary>
        /// Ignored.
        /// </summary>
        public bool Unique
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the name of the command line option: ignorecomments.
        /// </summary>
        public string CmdName
        {
            get
            {
                // This name must equal the string the handler passes to GetOption for
                // ignorecomments. The lower-case "c" in the class name does not affect matching.
                return "ignorecomments";
            }
        }

        /// <summary>
        /// Gets the description of the command line option in the current UI language.
        /// </summary>
        public string CmdDescription
        {
            get
            {
                return Resources.ProjectCompareOptionIgnorecomments_Description;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this command line option must be present when using projectcompare command line compare.
        /// </summary>
        public bool Mandatory
        {
            get
            {
                // Optional, because the handler uses "false" when the option is absent.
                return false;
            }
        }

        /// <summary>
        /// Gets the command name this command is an alias for, if this is an alias.
        /// </summary>
        public string AliasFor
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the value this command will assume when the user does not provide a value at the command line.
        /// </summary>
        public string DefaultValue
        {
            get
            {
                // An empty default, like the other two options, so the handler's "false" applies
                // when the option is missing.
                return string.Empty;
            }
        }

        /// <summary>
        /// Has no effect, this option does not support a default value.
        /// </summary>
        /// <param name="value">Value.</param>
        public void Check(string value)
        {
            // do nothing
        }
    }

    /// <summary>
    /// Class describing command line options.
    /// </summary>
    [TypeGuidAttribute("FA2FBBC7-B924-43F7-A48E-C5A4F6AB7A16")]
    class ProjectCompareOptionIgnoreProperties : ICommandLineOptionDescription
    {
        /// <summary>
        /// Ignored.
        /// </summary>
        public bool Unique
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the name of the command line option: ignoreproperties.
        /// </summary>
        public string CmdName
        {
            get
            {
                // This name must equal the string the handler passes to GetOption for
                // ignoreproperties.
                return "ignoreproperties";
            }
        }

        /// <summary>
        /// Gets the description of the command line option in the current UI language.
        /// </summary>
        public string CmdDescription
        {
            get
            {
                return Resources.ProjectCompareOptionIgnoreProperties_Description;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this command line option must be present when using projectcompare command line compare.
        /// </summary>
        public bool Mandatory
        {
            get
            {
                // Optional, because the handler uses "false" when the option is absent.
                return false;
            }
        }

        /// <summary>
        /// Gets the command name this command is an alias for, if this is an alias.
        /// </summary>
        public string AliasFor
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the value this command will assume when the user does not provide a value at the command line.
        /// </summary>
        public string DefaultValue
        {
            get
            {
                // An empty default. The value given on the command line goes unchanged to the
                // compare command as its fifth argument.
                return string.Empty;
            }
        }

        /// <summary>
        /// Has no effect, this option does not support a default value.
        /// </summary>
        /// <param name="value">Value.</param>
        public void Check(string value)
        {
            // do nothing
        }
    }
}
