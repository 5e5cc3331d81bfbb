using XenAPI;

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

        // Los discos de la VM, sin los CD, todos a copiar.
        public static discosXB Cargar(Session session, XenRef<VM> vmRef)
        {
            discosXB discos = new discosXB();
            discos.uuidVMOriginal = vmRef;
            foreach (XenRef<VBD> vbdRef in VM.get_record(session, vmRef).VBDs)
            {
                VBD vbd = VBD.get_record(session, vbdRef);
                string vdiRef = vbd.VDI;
                if (vbd.type == vbd_type.CD || vdiRef == null || vdiRef == Helper.NullOpaqueRef)
                    continue;
                VDI vdi = VDI.get_record(session, vbd.VDI);
                short posicion = System.Convert.ToInt16(vbd.userdevice);
                discos.set_vdiuuid(posicion, vdi.uuid);
                discos.set_vdiname(posicion, vdi.name_label);
                discos.set_vdisize(posicion, (ulong)vdi.virtual_size);
                discos.set_vdibackup(posicion, true);
                discos.NumeroDiscos++;
            }
            discos.NumeroDiscosACopiar = discos.NumeroDiscos;
            return discos;
        }
    }
}
