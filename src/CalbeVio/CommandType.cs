namespace CalbeVio
{
    /// <summary>
    /// The command a cmdlet runs; CommonStartProcess picks the operation on the target by it.
    /// </summary>
    public enum CommandType
    {
        InstallAgent,
        InstallManager,
        CheckAgentEnvironment,
        CheckManagerEnvironment,
        GetAgentConfig,
        ConfigAgentConfig,
        VerifyAgentConfig,
        GetManagerConfig,
        ConfigManagerConfig,
        VerifyManagerConfig
    }
}
