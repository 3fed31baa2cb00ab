// Part of the stand-in for the platform: the six roots of the option tree (PELTELOR.ElreVia.Core.Options).
namespace PELTELOR.ElreVia.Core.Options
{
    public enum OptionRoot
    {
        Project,
        ProjectDefaults,
        Machine,
        MachineProject,
        User,
        UserProject,
        USER = User,

        /// <summary>The options of all users of the machine.</summary>
        AllUsers = Machine,

        /// <summary>The trace editor's (part 143) roots: the user's options, the user's options of the project.</summary>
        USER_WORKSTATION = User, PROJECT_WORKSTATION = UserProject,

        /// <summary>The package manager's options: its dialogs' (the user's) and its global ones (the machine's).</summary>
        DialogOptions = User, GlobalOption = Machine,

        /// <summary>The Users and Groups page of the primary project's user management (part 135): listed
        /// with the user's options, so that Project Settings (part 093) shows it.</summary>
        Device = User,

        /// <summary>The remembered settings of the POU wizards: the user's options.</summary>
        Pou = User,

        /// <summary>The method, property and POU wizards' remembered language (read beside the POU
        /// wizard's key) and the interface wizard's choices for the project: the user's options.</summary>
        HKCU = User, Srv = User, ProjectUser = UserProject,

        /// <summary>The text editors' view flags and fold states (kept beside the user's paths): the user's options.</summary>
        PathsData = User,

        /// <summary>The options of the plug-ins (the online manager's gateways): the user's options.</summary>
        Plugin = User,

        /// <summary>The window layout (the editors' splitter positions per object): the user's options.</summary>
        LayoutProfile = User,

        /// <summary>The text editors' option pages (part 095): the user's options.</summary>
        Text = User,

        /// <summary>Find and replace's remembered choices and the bookmarks of the last projects: the user's options.</summary>
        ElreVia = User, Projects = User,

        /// <summary>The environment options (the Smart coding page): the machine's options, where the IEC text
        /// editor reads the Smart coding switches.</summary>
        Environment = Machine,

        /// <summary>The Smart coding switches that the cross reference view reads (part 136), kept where the
        /// Smart coding page writes them: the machine's options, as Environment.</summary>
        UserOptions = Machine,

        /// <summary>The transition wizard's remembered language (read beside the POU wizard's key): the user's
        /// options, as Pou.</summary>
        ProjectOptions = User,

        /// <summary>The network languages' options (part 111): the user's options.</summary>
        Custom = User,

        /// <summary>The project archive's remembered choices (part 059): the user's options.</summary>
        UserMachine = User,

        /// <summary>The library options page (part 027), listed under Tools: the user's options.</summary>
        Tools = User,

        /// <summary>The SFC object's option keys (part 117): the current user's options, the machine's (where its
        /// option page writes them, as the common machine options) and the defaults of new projects.</summary>
        CurrentUser = User, LocalMachine = Machine, CommonMachine = Machine, Default = ProjectDefaults,

        HomeDirectory = User, ProjectUserDirectory = UserProject,

        /// <summary>The online help's culture (part 088): the machine's options.</summary>
        Computer = Machine,

        /// <summary>The visualization's options (part 073; the text list, part 034, keeps the same key under LocalMachine).</summary>
        Local = Machine,

        /// <summary>The CAM editor's options (grid, colours): the user's options.</summary>
        Profile = User,

        /// <summary>The symbol configuration editor's view options (part 024): the user's options.</summary>
        CurrentUserSettings = User,

        /// <summary>The data source editor's options (part 151): the machine's options.</summary>
        HKLM = Machine,

        /// <summary>The visualization elements' options (part 064): the user's options.</summary>
        SystemUser = User,

        /// <summary>The Visual Styles Editor's options (part 114), its key made where missing: the user's options.</summary>
        CreateIfNotExist = User,
        /// <summary>The element repository's (part 122) spelling of the machine's options.</summary>
        MACHINE = Machine,
        /// <summary>The element repository's (part 122) options kept with the project (its visualization profile).</summary>
        WorkspaceOptions = Project
    }
}
