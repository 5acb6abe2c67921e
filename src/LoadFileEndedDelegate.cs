/*
 * Parameterless void callback signature, named for signalling that file loading ended.
 */
namespace Log_DataNet2
{
    public delegate void LoadFileEndedDelegate();
}
