/*
 * Describes what the add-library dialog decided to add, and converts it to and from string arrays
 * for batch commands. CreateBatchArguments writes the subclass tag at index 0, followed by the
 * subclass's fields in a fixed order. ParseBatchArguments reads that tag and calls the matching
 * subclass constructor, which requires the exact array length. An empty array or an unknown tag
 * gives null, and a null array throws ArgumentNullException.
 */
using System;
using PELTELOR.ElreVia.Core.Commands;

namespace PELTELOR.ElreVia.LibManEditor
{
    public abstract class AbstractAddInfo
    {
        /// <summary>
        /// The setter is protected so the batch constructors can assign the namespace after calling
        /// base(null).
        /// </summary>
        public string Namespace { get; protected set; }

        protected AbstractAddInfo(string ns)
        {
            Namespace = ns;
        }

        public abstract string[] CreateBatchArguments();

        public static AbstractAddInfo ParseBatchArguments(string[] batchCommand, string[] batchArguments)
        {
            if (batchArguments == null)
            {
                throw new ArgumentNullException("batchArguments");
            }

            if (batchArguments.Length == 0)
            {
                // no arguments
                return null;
            }

            // The tag must equal the class name exactly, including case, as written by
            // CreateBatchArguments.
            switch (batchArguments[0])
            {
                case "AddPlaceholderInfo":
                    return new AddPlaceholderInfo(batchCommand, batchArguments);

                case "AddLibraryInfo":
                    return new AddLibraryInfo(batchCommand, batchArguments);
            }

            return null;
        }
    }

    internal class AddPlaceholderInfo : AbstractAddInfo
    {
        public string Placeholder { get; private set; }

        public string DefaultResolution { get; private set; }

        public string Redirection { get; private set; }

        public AddPlaceholderInfo(string placeholder, string defaultResolution, string redirection, string ns)
            : base(ns)
        {
            Placeholder = placeholder;
            DefaultResolution = defaultResolution;
            Redirection = redirection;
        }

        /// <summary>
        /// The expected layout is [tag, placeholder, default resolution, redirection, namespace],
        /// exactly 5 items. The tag at index 0 is not checked here.
        /// </summary>
        public AddPlaceholderInfo(string[] batchCommand, string[] batchArguments)
            : base(null)
        {
            if (batchArguments == null)
            {
                throw new ArgumentNullException("batchArguments");
            }

            if (batchArguments.Length < 5)
            {
                throw new BatchTooFewArgumentsException(batchCommand, batchArguments.Length, 5);
            }

            if (batchArguments.Length > 5)
            {
                throw new BatchTooManyArgumentsException(batchCommand, batchArguments.Length, 5);
            }

            Placeholder = batchArguments[1];
            DefaultResolution = batchArguments[2];
            Redirection = batchArguments[3];
            Namespace = batchArguments[4];
        }

        /// <summary>
        /// The order must match the indexes read by the batch constructor. Null properties, such as
        /// a missing redirection, are written as null elements.
        /// </summary>
        public override string[] CreateBatchArguments()
        {
            return new string[]
                     {
                         "AddPlaceholderInfo",
                         Placeholder,
                         DefaultResolution,
                         Redirection,
                         Namespace
                     };
        }
    }

    internal class AddLibraryInfo : AbstractAddInfo
    {
        public string Library { get; private set; }

        public AddLibraryInfo(string library, string ns)
            : base(ns)
        {
            Library = library;
        }

        /// <summary>
        /// The expected layout is [tag, library, namespace], exactly 3 items. The tag at index 0 is
        /// not checked here.
        /// </summary>
        public AddLibraryInfo(string[] batchCommand, string[] batchArguments)
            : base(null)
        {
            if (batchArguments == null)
            {
                throw new ArgumentNullException("batchArguments");
            }

            if (batchArguments.Length < 3)
            {
                throw new BatchTooFewArgumentsException(batchCommand, batchArguments.Length, 3);
            }

            if (batchArguments.Length > 3)
            {
                throw new BatchTooManyArgumentsException(batchCommand, batchArguments.Length, 3);
            }

            Library = batchArguments[1];
            Namespace = batchArguments[2];
        }

        public override string[] CreateBatchArguments()
        {
            return new string[]
                     {
                         "AddLibraryInfo",
                         Library,
                         Namespace
                     };
        }
    }
}
