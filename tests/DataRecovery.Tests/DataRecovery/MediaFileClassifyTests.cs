using DataRecovery.Utilities;
using Xunit;

namespace DataRecovery.Tests.DataRecovery
{
    public class MediaFileClassifyTests
    {
        [Fact]
        public void FilesAreClassifiedByWholeExtensionAudioFirst()
        {
            MediaFileClassify classify = new MediaFileClassify();
            Assert.Equal(1, classify.GetFileType(@"C:\Music\song.M4A"));
            // .rm is in the audio and the video lists: audio wins
            Assert.Equal(1, classify.GetFileType("clip.rm"));
            Assert.Equal(2, classify.GetFileType("clip.rmvb"));
            Assert.Equal(3, classify.GetFileType("IMG_0001.JPG"));
            // a part of an extension is no match, nor is a name without one
            Assert.Equal(-1, classify.GetFileType("photo.jp"));
            Assert.Equal(-1, classify.GetFileType("README"));
        }
    }
}
