/*
 * Gives typed, read-only access to the strings of one embedded resource table. Each property
 * passes its own key and the shared Culture to a single ResourceManager, which is created on first
 * use and then reused. Culture is the only state that callers set; leaving it null makes every
 * lookup follow the calling thread's current UI culture.
 */
namespace PELTELOR.ElreVia.PackageManagement {
    using System;

    /// <summary>The texts and icons of PropertyGridStrings.resx, read by name.</summary>
    internal class PropertyGridStrings {
        /// <summary>
        /// Null until ResourceManager is first read; after that it holds the one instance that
        /// every property goes through.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Creates the manager on the first call only, so later lookups reuse the resource
                // sets it has already loaded.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must match the manifest name of the embedded table in this
                    // assembly; otherwise every GetString below throws
                    // MissingManifestResourceException.
                    resourceMan = new global::System.Resources.ResourceManager("PELTELOR.ElreVia.PackageManagement.PropertyGridStrings", typeof(PropertyGridStrings).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Passed to every GetString call; null means the thread's CurrentUICulture, and a culture
        /// without its own entry falls back to the neutral resources.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string PropertyGridDeviceDescriptionItemDescriptionAttributePath {
            // Each property looks its key up on every read, so a change of Culture takes effect on
            // the next read; a key absent from the table yields null, not an exception.
            get { return ResourceManager.GetString("PropertyGridDeviceDescriptionItemDescriptionAttributePath", Culture); }
        }

        internal static string PropertyGridInformationalItemDescriptionAttributePath {
            get { return ResourceManager.GetString("PropertyGridInformationalItemDescriptionAttributePath", Culture); }
        }

        internal static string PropertyGridLibraryItemDescriptionAttributePath {
            get { return ResourceManager.GetString("PropertyGridLibraryItemDescriptionAttributePath", Culture); }
        }

        internal static string PropertyGridLibraryProfileItemDescriptionAttributePath {
            get { return ResourceManager.GetString("PropertyGridLibraryProfileItemDescriptionAttributePath", Culture); }
        }

        internal static string PropertyGridPluginItemDescriptionAttributePath {
            get { return ResourceManager.GetString("PropertyGridPluginItemDescriptionAttributePath", Culture); }
        }

        internal static string PropertyGridPopupInsertionPositionDescriptionAttributeCommand {
            get { return ResourceManager.GetString("PropertyGridPopupInsertionPositionDescriptionAttributeCommand", Culture); }
        }

        internal static string PropertyGridPopupInsertionPositionDescriptionAttributeWhere {
            get { return ResourceManager.GetString("PropertyGridPopupInsertionPositionDescriptionAttributeWhere", Culture); }
        }

        internal static string PropertyGridProfileItemDescriptionAttributePath {
            get { return ResourceManager.GetString("PropertyGridProfileItemDescriptionAttributePath", Culture); }
        }

        internal static string PropertyGridResourceFileItemDescriptionAttributePath {
            get { return ResourceManager.GetString("PropertyGridResourceFileItemDescriptionAttributePath", Culture); }
        }

        internal static string PropertyGridVendorDescriptionItemDescriptionAttributePath {
            get { return ResourceManager.GetString("PropertyGridVendorDescriptionItemDescriptionAttributePath", Culture); }
        }

        internal static string PropertyGridVisualisationStyleItemDescriptionAttributePath {
            get { return ResourceManager.GetString("PropertyGridVisualisationStyleItemDescriptionAttributePath", Culture); }
        }

        internal static string resx {
            get { return ResourceManager.GetString("resx", Culture); }
        }

    }
}
