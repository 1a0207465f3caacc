/*
 * Holds the process-wide settings instance that CallbackHandlers builds and reads.
 */
using TreehouseLibrary;


internal class Custom 
{    
    public static CustomSettings CustomSettings;
    
    
}
