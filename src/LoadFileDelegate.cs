/*
 * File-loading callback; the ref list lets the handler replace the caller's list.
 */
using System.Collections.Generic;
using System.IO;

namespace Log_DataNet2
{
    public delegate void LoadFileDelegate(FileInfo file, ref List<Log> logs);
}
