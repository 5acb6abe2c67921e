/*
 * Parameterless void callback signature, named for clearing a data grid.
 */
namespace Log_DataNet2
{
    public delegate void ClearDatagridDelegate();
}
