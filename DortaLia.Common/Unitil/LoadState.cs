/*
 * Download states of an item. Several names share one value, so Complete equals Ready and Loading
 * equals Updating when compared.
 */
namespace DortaLia.Common.Unitil
{
    /// <summary>
    /// Download state of an item.
    /// </summary>
    public enum LoadState
    {
        Ready = 0,
        Complete = Ready,
        FirstTime = 1,
        NotLoaded = FirstTime,
        Update = 2,
        NeedUpdate = Update,
        Waiting = 3,
        Preparing = 4,
        Updating = 5,
        Loading = Updating,
        UpdateFailed = 6,
        Retry = UpdateFailed,
    }
}
