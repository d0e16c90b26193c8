/*
 * Declares the touchscreen callback contract, an empty browse-list type it passes, and the
 * numbered track types.
 */
using Crestron.SimplSharp.Net.Http;
using Crestron.SimplSharp;

namespace CallaTo
{
    public interface ITouchscreen
    {
        void ReturnedBrowseList(UIBrowseList returnedMenu);
        void ReturnedBrowseListContainer(UIBrowseList returnedMenu);
    }

    public class UIBrowseList
    {
    }

    /// <summary>
    /// Values are set explicitly, so casting an int from 0 to 3 maps to these members.
    /// </summary>
    public enum eTrackType
    {
        AudioTrack = 0,
        AudioBroadcast = 1,
        AudioBook = 2,
        Playlist = 3
    }
}
