/*
 * Checks two app rules directly, without launching the app: which media items become offline
 * tracks, and how HTML text becomes formatted spans.
 */
using System.Collections.Generic;
using System.Linq;
using DorsaNo.Converters;
using DorsaNo.Helpers;
using FenbeZa.ServiceModels.Media;
using Xamarin.Forms;
using Xunit;

namespace DorsaNo.Tests
{
    public class RuleTests
    {
        [Fact]
        public void OnlyAudioItemsAreKeptInTheirOrder()
        {
            // Constructor arguments are id, display name, type and SAS. Only the two audio items
            // should remain, in order, and the first has no file name.
            var items = new List<MediaItem>
            {
                new MediaItem(1, "b", MediaType.Audio, "?1"),
                new MediaItem(2, "v", MediaType.Video, "?2"),
                new MediaItem(3, "u", MediaType.Unknown, "?3"),
                new MediaItem(4, "a", MediaType.Audio, "?4") { Filename = "a.wav" }
            };

            var kept = ModelHelpers.ConvertOnlineMediaItemToOffline(items);

            Assert.Equal(new[] { ("b", "?1", null), ("a", "?4", "a.wav") }, kept.Select(m => (m.Title, m.SAS, m.FileName)));
        }

        [Fact]
        public void HtmlLabelConverterDropsTagsAndUnderlinesOnlyTheLinkText()
        {
            // The entity is decoded and every tag is dropped while its text is kept. Only the
            // anchor's text is underlined.
            var text = (FormattedString)new HtmlLabelConverter().Convert("<p>Fish <b>&amp;</b> <a href=\"x\">chips</a> <abbr>now</abbr></p>", null, null, null);

            Assert.Equal("Fish & chips now", text.ToString());
            Assert.Equal("chips", text.Spans.Single(s => s.TextDecorations == TextDecorations.Underline).Text);
        }
    }
}
