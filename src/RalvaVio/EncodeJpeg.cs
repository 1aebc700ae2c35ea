namespace RalvaVio
{
    public class EncodeJpeg : EncodeFormat
    {
        unsafe public int Quality
        {
            get 
            {
                        // Reads the first int of the shared native parameter block that the base
                        // class owns.
                        return (int)*(int*)Parameter;
            }
            set 
            {
                        *((int*)Parameter) = value;
            }
        }
    }
}
