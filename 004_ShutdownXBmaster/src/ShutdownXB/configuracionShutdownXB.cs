using System;

namespace ShutdownXB
{
    // Lo que se pasa a ShutdownXB en la línea de comandos.
    public class configuracionShutdownXB
    {
        public String Server = "";
        public String User = "";
        public String Password = "";
        // Sin -t es como -t -1: apagar el servidor.
        public int Minutes = -1;
        public String MACServer;
    }
}
