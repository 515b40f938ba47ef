/*
 * Bundles parameter names, two dates and untyped data; SendDataProc is a callback receiving an
 * owner and such data.
 */
using System;

namespace DeviceWork
{
  public struct Parms
    {
     public 
               string NameP2; 
     public     string NameP3;
     public     string NameP4;
     public     string NameP5;
     public   DateTime Date1;
     public   DateTime Date2;

        public object DATA;
    }

    public delegate void SendDataProc(object owner, object DATA);

}
