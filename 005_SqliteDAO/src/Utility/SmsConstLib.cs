namespace SqliteDAO.Utility
{
    public enum FileType
    {
        Photo, PhotoVideo, VoiceMemos, unknown
    }

    /// <summary>
    /// Some values combine others: VideoPodcast 6 = Video 2 | Podcast 4, TVAndMusic 96 = 32 | 64,
    /// and VoiceMemo 1048577 = 1048576 | Audio 1.
    /// </summary>
    public enum MediaType
    {
        AudioAndVideo = 0, //视频和音频。
        Audio = 1, //音乐。
        Video = 2, //视频。
        Podcast = 4, //Podcast 节目。
        VideoPodcast = 6, //Video Podcast
        Audiobook = 8, //有声书。
        MusicVideo = 32, //音乐视频～
        TVShow = 64, //电视节目。
        TVAndMusic = 96, //电视节目和音乐。
        Ringtone = 16384, //铃声。
        Books = 4194304, //电子书。
        iTunesUGroup = 2097152, //itunesU 课程的某一分组。
        iTunesU = 2097153, //itunesU 课程。
        iTunesUVideo = 2097154, //itunesU 视频类型的课程。
        PDFBooks = 8388608, //PDF电子书。
        VoiceMemo = 1048577 //录音备忘录
    }
}
