namespace LORDETRO
{
    /// <summary>Schemas defines changes in the Protocol (examples: new compression, new levels of data)</summary>
    public enum SCHEMA_AUTOTUNE
    {
        /// <summary>
        /// Schema for Autotune Service
        /// </summary>
        SCHEMA_1 = 1,

        /// <summary>
        /// Last Schema
        /// </summary>
        SCHEMA_LATEST = SCHEMA_1 
    }
}
