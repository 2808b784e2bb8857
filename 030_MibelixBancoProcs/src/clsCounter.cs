namespace Mibelix.Banco.Procs
{
    using System.Collections.Generic;

    /// <summary>
    /// Zählt, wie oft eine Funktion (Kürzel wie "UEB", "AUB") in dieser Sitzung benutzt wurde.
    /// </summary>
    public static class clsCounter
    {
        private static Dictionary<string, int> mFuncCount = new Dictionary<string, int>();

        public static void AddFuncCount(string Func)
        {
            int count;
            mFuncCount.TryGetValue(Func, out count);
            mFuncCount[Func] = count + 1;
        }
    }
}
