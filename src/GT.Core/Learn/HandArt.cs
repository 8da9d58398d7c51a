using System.Collections.Generic;

namespace GT.Core.Learn
{
    /// <summary>The finger geometry drawn over the hands picture.</summary>
    public class HandArt
    {
        public double W;
        public double H;
        public IDictionary<string, HandShape> Shapes;
    }

    /// <summary>One finger of the hands picture: its outline, fingertip and length.</summary>
    public class HandShape
    {
        public string D;
        public double[] Tip;
        public double Len;
    }
}
