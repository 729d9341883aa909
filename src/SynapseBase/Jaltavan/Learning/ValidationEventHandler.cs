namespace Jaltavan.Learning
{
    /// <summary>
    /// Event that indicates failures in a validation operation. It may be indicative
    /// of either minor or serious errors.
    /// </summary>
    public delegate void ValidationEventHandler(object sender, ValidationEventArgs e);
}
