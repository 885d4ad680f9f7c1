namespace AppClient.Resources
{
    /// <summary>
    /// The wash-now window: from StartHour to EndHour (local hours).
    /// </summary>
    public enum KeyValues
    {
        StartHour = 9,
        EndHour = 20
    }
}
