namespace GT.Core.Games
{
    /// <summary>A real car of the race garage, as listed in the car catalog.</summary>
    public class RealCar
    {
        public string Id;
        public int Order;
        public int Price;
        public string Color;
        public string Name;
        public string Brand;
        public int? Year;
        public CarCredit Credit;
    }

    /// <summary>Who made a car's art and under which licence.</summary>
    public class CarCredit
    {
        public string Author;
        public string Licence;
    }
}
