using Newtonsoft.Json;
using UnityEngine;

namespace extrastrings {
    /// <summary>
    ///     Shows a pre-roll banner on the page hosting the player.
    /// </summary>
    public class extrastringsclass {
        /// <summary>
        ///     Puts the banner image, linked to its url, at the top of the page.
        /// </summary>
        public void extra_strings_webplayer(string banner, string url) {
            Application.ExternalEval(@"
                var link = document.createElement('a');
                link.href = " + JsonConvert.ToString(url) + @";
                link.target = '_blank';
                var image = document.createElement('img');
                image.src = " + JsonConvert.ToString(banner) + @";
                link.appendChild(image);
                document.body.insertBefore(link, document.body.firstChild);
            ");
        }
    }
}
