namespace IXVEVO.Vision.HW.Cntrl
{
    //*******************************
    // this will be different for each .lib where return codes are defined.
    // 
    //*******************************
    public static class ReturnCodes
    {
#pragma warning disable CA1720 // Identifier contains type name
        public static int Code
        {
            get
            {
                // 8000000
                // 8FFFFFF
                return 8000000;
            }
        }
#pragma warning restore CA1720 // Identifier contains type name
    }
}
