using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace FusionClientApp.Helpers
{
    public class YoutubeHelper
    {
        private static readonly Regex VideoIdPattern = new Regex(@"(?:[?&]v=|youtu\.be/|/embed/)([A-Za-z0-9_-]+)");

        /// <summary>
        /// The video id of a watch?v=, youtu.be/ or embed/ address; null when it has none.
        /// </summary>
        public string GetVideoId(string url)
        {
            var match = VideoIdPattern.Match(url ?? string.Empty);
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>
        /// The address that plays the video; null for an empty id.
        /// </summary>
        public Task<string> GetYouTubeUrl(string videoId)
        {
            return Task.FromResult(string.IsNullOrEmpty(videoId) ? null : "https://www.youtube.com/watch?v=" + videoId);
        }
    }
}
