namespace ExecXB
{
    // Los discos de una máquina virtual por su posición (userdevice del VBD), de 0 a 19.
    public class discosXB
    {
        private string[] _vdiuuid = new string[20];
        private string[] _vdiname = new string[20];
        private ulong[] _vdisize = new ulong[20];
        private bool[] _vdibackup = new bool[20];
        private bool[] _vdierror = new bool[20];

        public string uuidVMOriginal = "";
        public short NumeroDiscos = 0;
        public short NumeroDiscosACopiar = 0;

        public void set_vdiuuid(int disco, string valor) { _vdiuuid[disco] = valor; }
        public string get_vdiuuid(int disco) { return _vdiuuid[disco] ?? ""; }
        public void set_vdiname(int disco, string valor) { _vdiname[disco] = valor; }
        public string get_vdiname(int disco) { return _vdiname[disco] ?? ""; }
        public void set_vdisize(int disco, ulong valor) { _vdisize[disco] = valor; }
        public ulong get_vdisize(int disco) { return _vdisize[disco]; }
        public void set_vdibackup(int disco, bool valor) { _vdibackup[disco] = valor; }
        public bool get_vdibackup(int disco) { return _vdibackup[disco]; }
        public void set_vdierror(int disco, bool valor) { _vdierror[disco] = valor; }
        public bool get_vdierror(int disco) { return _vdierror[disco]; }
    }
}
