namespace Get.Plugins.STC.Qitaf.Dto
{
    /// <summary>
    /// A request body that ApiClient posts to the loyalty API as JSON.
    /// </summary>
    public interface IRequest
    {
    }
}
