namespace Zenriren.Web
{
    public interface IHtmlTag
    {
        string ToString();
        string Get();
    }
}
