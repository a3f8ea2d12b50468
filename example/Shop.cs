/*
 * Order is marked as an XML root named "order"; Line is reached only through its Lines array.
 */
using System.Xml.Serialization;

namespace Shop
{
    [XmlRoot("order")]
    public class Order
    {
        public string Customer;
        public Line[] Lines;
    }

    public class Line
    {
        public string Product;
        public int Quantity;
    }
}
