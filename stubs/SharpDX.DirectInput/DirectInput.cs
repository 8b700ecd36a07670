// Stand-in for the SharpDX.DirectInput package, which no registry serves here: DirectInput
// and the game controller device are simulated. It holds only the members that
// InputMappingSystem and InputMappingSystem2 call, plus SimulatedController, with which a
// caller attaches a controller (its name, buttons, POV hats and axes) and sets its state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharpDX.DirectInput
{
    public enum DeviceClass { GameControl }

    public enum DeviceEnumerationFlags { AttachedOnly }

    public enum DeviceAxisMode { Absolute }

    public static class ObjectGuid
    {
        public static readonly Guid XAxis = Id(1), YAxis = Id(2), ZAxis = Id(3), RxAxis = Id(4), RyAxis = Id(5), RzAxis = Id(6);
        public static readonly Guid Slider = Id(7), Button = Id(8), PovController = Id(9);

        private static Guid Id(int n)
        {
            return new Guid(n, 0, 0, new byte[8]);
        }
    }

    public class DeviceObjectId
    {
        public int InstanceNumber { get; set; }
    }

    public class DeviceObjectInstance
    {
        public Guid ObjectType { get; set; }
        public string Name { get; set; }
        public int Offset { get; set; }
        public DeviceObjectId ObjectId { get; set; }
    }

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; set; }
    }

    public class DeviceProperties
    {
        public DeviceAxisMode AxisMode { get; set; }
        public string InstanceName { get; set; }
    }

    /// <summary>
    /// The joystick state: 128 buttons, 4 POV values (-1 when centred), 2 sliders and six axes.
    /// </summary>
    public class JoystickState
    {
        public bool[] Buttons { get; set; } = new bool[128];
        public int[] PointOfViewControllers { get; set; } = { -1, -1, -1, -1 };
        public int[] Sliders { get; set; } = new int[2];
        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }
        public int RotationX { get; set; }
        public int RotationY { get; set; }
        public int RotationZ { get; set; }

        internal JoystickState Copy()
        {
            JoystickState copy = (JoystickState)MemberwiseClone();
            copy.Buttons = (bool[])Buttons.Clone();
            copy.PointOfViewControllers = (int[])PointOfViewControllers.Clone();
            copy.Sliders = (int[])Sliders.Clone();
            return copy;
        }
    }

    /// <summary>
    /// A game controller plugged into the simulated machine.
    /// </summary>
    public class SimulatedController
    {
        internal static readonly List<SimulatedController> Attached = new List<SimulatedController>();
        private static readonly Guid[] Axes = { ObjectGuid.XAxis, ObjectGuid.YAxis, ObjectGuid.ZAxis, ObjectGuid.RxAxis, ObjectGuid.RyAxis, ObjectGuid.RzAxis };

        private readonly JoystickState state = new JoystickState();

        internal Guid InstanceGuid { get; } = Guid.NewGuid();
        internal string Name { get; }
        internal List<DeviceObjectInstance> Objects { get; } = new List<DeviceObjectInstance>();

        private SimulatedController(string name)
        {
            Name = name;
        }

        public static SimulatedController Attach(string name)
        {
            SimulatedController controller = new SimulatedController(name);
            lock (Attached)
                Attached.Add(controller);
            return controller;
        }

        public void Detach()
        {
            lock (Attached)
                Attached.Remove(this);
        }

        /// <summary>
        /// Adds an object; its offset follows the joystick state's layout.
        /// </summary>
        public SimulatedController AddObject(Guid type, int instanceNumber, string name)
        {
            int offset = type == ObjectGuid.Button ? 48 + instanceNumber
                : type == ObjectGuid.PovController ? 32 + 4 * instanceNumber
                : type == ObjectGuid.Slider ? 24 + 4 * instanceNumber
                : 4 * Array.IndexOf(Axes, type);
            Objects.Add(new DeviceObjectInstance { ObjectType = type, Name = name, Offset = offset, ObjectId = new DeviceObjectId { InstanceNumber = instanceNumber } });
            return this;
        }

        public void SetState(Action<JoystickState> change)
        {
            lock (state)
                change(state);
        }

        internal JoystickState GetState()
        {
            lock (state)
                return state.Copy();
        }
    }

    public class DirectInput : IDisposable
    {
        internal bool IsDisposed { get; private set; }

        /// <summary>
        /// Both arguments are ignored and every attached controller is listed, whereas SharpDX
        /// filters devices by class and flags.
        /// </summary>
        public IList<DeviceInstance> GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags flags)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("DirectInput");
            lock (SimulatedController.Attached)
                return SimulatedController.Attached.Select(c => new DeviceInstance { InstanceGuid = c.InstanceGuid }).ToList();
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public class Joystick : IDisposable
    {
        private readonly DirectInput directInput;
        private readonly SimulatedController controller;
        private bool acquired;
        private bool disposed;

        public DeviceProperties Properties { get; }

        /// <summary>
        /// An unknown instance GUID gives an ArgumentException here; SharpDX reports a failed
        /// device creation as a SharpDXException.
        /// </summary>
        public Joystick(DirectInput directInput, Guid instanceGuid)
        {
            lock (SimulatedController.Attached)
                controller = SimulatedController.Attached.FirstOrDefault(c => c.InstanceGuid == instanceGuid);
            if (controller == null)
                throw new ArgumentException("No attached device has the instance " + instanceGuid);
            this.directInput = directInput;
            Properties = new DeviceProperties { InstanceName = controller.Name };
        }

        public bool IsDisposed
        {
            get { return disposed || directInput.IsDisposed; }
        }

        public void Dispose()
        {
            acquired = false;
            disposed = true;
        }

        /// <summary>
        /// Acquiring here always succeeds and only sets a flag; in SharpDX the call goes to
        /// DirectInput and can throw a SharpDXException.
        /// </summary>
        public void Acquire()
        {
            acquired = true;
        }

        public void Unacquire()
        {
            acquired = false;
        }

        public IList<DeviceObjectInstance> GetObjects()
        {
            return controller.Objects.ToList();
        }

        /// <summary>
        /// The state at this moment; the device must be acquired and still attached.
        /// </summary>
        public JoystickState GetCurrentState()
        {
            bool attached;
            lock (SimulatedController.Attached)
                attached = SimulatedController.Attached.Contains(controller);
            // This stub throws InvalidOperationException, whereas SharpDX reports a device that is
            // not acquired or is lost as a SharpDXException carrying the DirectInput error code.
            if (!acquired || !attached)
                throw new InvalidOperationException("The device is not acquired or no longer attached.");
            return controller.GetState();
        }
    }
}
