namespace zentevio
{
    public class myClass
    {
        /// <summary>
        /// This method does nothing.
        /// </summary>
        public static void test()
        {
           
        }
    }
}
