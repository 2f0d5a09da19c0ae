namespace UserPasswordSelfServiceCommon
{
    public enum InstallMode
    {
        AdvanceSetup,
        InstallByProgram
    }

    /// <summary>
    /// Feature codes, summed into one value: 1 - Self-Service, 2 - Helpdesk, 4 - Self-Update.
    /// The names are the captions of the feature check boxes.
    /// </summary>
    public enum FunctionalMode
    {
        SelfService = 1,
        Helpdesk = 2,
        UpdateOwnProfile = 4,
        SelfUpdate = UpdateOwnProfile
    }

    /// <summary>
    /// The account the service logs on as: an existing one or one the setup creates.
    /// </summary>
    public enum ServiceLoginUser
    {
        ExistingUser,
        NewUser,
        SelectUser = ExistingUser,
        CreateUser = NewUser
    }

    public enum StorageMode
    {
        XMLFile,
        ActiveDirectory
    }
}
