/*
 * Holds an element attribute's data type, chosen among String, Html and Link.
 */
namespace Evvitor.Service.Core.Data
{
    public class ElementAttribute
    {
        public AttributeDataType DataType { get; set; }

        public enum AttributeDataType
        {
            String,
            Html,
            Link
        }
    }
}
