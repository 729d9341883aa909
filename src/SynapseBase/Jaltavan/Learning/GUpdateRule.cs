namespace Jaltavan.Learning
{
    /// <summary>
    /// An update rule the designer offers for its boxes.
    /// </summary>
    public interface GUpdateRule : UpdateRule
    {
    }
}
