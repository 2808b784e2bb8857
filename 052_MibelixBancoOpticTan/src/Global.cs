/*
 * Static fields carry the version, start code and data fields from FlickerCode's callers into
 * InitGrafik.
 */
using System;

namespace Mibelix.Banco.OpticTan
{
  class Global
  {
    public static String Version;
    public static string Bde1 = "";
    public static string Bde2 = "";
    public static string Bde3 = "";
    public static string StartCode;

    public Global()
    {
    }
  }
}
