/*
 * Names the five kinds of column a file browser listing can show.
 */
using UnityEngine;

public enum FileBrowserColumnType
{
    Name,
    CreationDate,
    ModificationDate,
    Size,
    Image
}
