// Stand-in for the robot controller's motion system (a device these machines lack): the mechanical
// units that the stand-in controller was seeded with. Written from the library's callers; see README.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.Dcl.Motion
{
    public class MechanicalUnit
    {
        internal MechanicalUnit(string name) { Name = name; }

        public string Name { get; private set; }
    }

    public class Motion : IDisposable
    {
        public List<MechanicalUnit> MechUnits
        {
            get { return VirtualController.MechanicalUnits.Select(n => new MechanicalUnit(n)).ToList(); }
        }

        public void Dispose() { }
    }
}
