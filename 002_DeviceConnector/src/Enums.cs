using System;

namespace DeviceConnector
{
    /// <summary>
    /// How the device is connected to the computer
    /// </summary>
    public enum ConnetTypeEnum
    {
        Normal,
        WifiConnect
    }

    /// <summary>
    /// Device type like iPhone,iPod,iPad, from the device class
    /// </summary>
    public enum DeviceTypeEnum
    {
        unknown,
        iPhone,
        iPad,
        iPodTouch
    }

    /// <summary>
    /// The families iDeviceInfo tells apart
    /// </summary>
    public enum DeviceFamily
    {
        Unknown,
        iPod_Classic,
        iPod_Gen5,
        iPod_Nano_Gen3,
        iPod_Nano_Gen4,
        iPod_Nano_Gen5,
        iPod_Nano_Gen6,
        iPod_Nano_Gen7,
        iPod_Shuffle_Gen1,
        iPod_Shuffle_Gen2,
        iPod_Shuffle_Gen3,
        iPod_Shuffle_Gen4,
        iPod_Touch_1,
        iPod_Touch_2,
        iPod_Touch_3,
        iPod_Touch_4,
        iPod_Touch_5,
        iPhone,
        iPhone_3G,
        iPhone_3GS,
        iPhone_4,
        iPhone_4S,
        iPhone_5,
        iPhone_5C,
        iPhone_5S,
        iPad_1,
        iPad_2,
        The_New_iPad,
        iPad_4,
        iPad_Air,
        iPad_mini,
        iPad_mini_2
    }

    /// <summary>
    /// Which entries of a folder GetItemsInDirectory lists. The "." and ".." entries are never
    /// listed. All and FilesOnly both give files and folders (the callers walk the folders of a
    /// FilesOnly list); RegularFiles gives the files alone.
    /// </summary>
    public enum DirectoryItems
    {
        All,
        FilesOnly,
        RegularFiles
    }

    /// <summary>
    /// Type of an entry on the device
    /// </summary>
    public enum FileType
    {
        File,
        Directory
    }

    /// <summary>
    /// How iDeviceFile opens a file: READ is Open | Read.
    /// </summary>
    [Flags]
    public enum OpenMode
    {
        Open = 1,
        Read = 2,
        READ = Open | Read
    }
}
