using System;
using System.Collections.Generic;
using Jaltavan.Learning;
using Jaltavan.Maths;
using System.Reflection;
using System.Resources;
using Jaltavan.Settings;
using System.Xml;
using System.Drawing;

namespace Jaltavan.Core
{
    /// <summary>
    /// A Gui representation of a Plugin. This class is the bridge
    /// between the logic and the GuiPlug which is located in the 
    /// visiual library. It stores layout information such as Location and 
    /// size and also implements the SignalEmitter interface. It hold information
    /// about what links that are connected to it.
    /// </summary>
    /// <see cref="GuiPlug"/>
    /// <see cref="ErrorAlert"/>
    /// <see cref="StructureChangedEventArgs"/>
    /// <see cref="ErrorReportStyle"/>
    /// <see cref="ErrorAlert"/>
    /// <see cref="UpdateWeightsEventArgs"/>
    /// <see cref="ErrorReportProvider"/>
    /// <see cref="XmlSerializable"/>    
    public class GPlugBox : Box,
                       Group, // Needed connection aware structures.
                       UniqueItem,
                       DNamedItem,
                       XmlSerializable,
                       SettingProvider,
                       ErrorReportProvider,
                       IComparable<GPlugBox>
    {
        #region member variables
        private GuiPlug plug;
        private SignalReciever rec;
        private SignalEmitter emt;

        internal Structure structure;

        private List<PortRef> inputs = new List<PortRef>();
        private List<PortRef> outputs = new List<PortRef>();

        private Group parent = null;

        private Vector location;
        private Vector size;

        private PortRef host;

        private bool Virgin = true;

        #endregion //member variables

        /// <summary>
        /// Constructor that is used when processing a new plugin from
        /// the user interface or when you want to create a specific 
        /// kind of PlugBox of a Cameleon.
        /// </summary>
        /// <param name="plug">the plugin to include in the structure</param>
        /// <param name="p">The structure this plugbox will belong</param>
        public GPlugBox(GuiPlug plug, Structure p)
            : base(plug is Cameleon ? (plug as Cameleon).BaseComponent : (Atom)plug)
        {
            this.plug = plug;
            if ((plug) is Cameleon)
            {
                (plug as Cameleon).BaseChanged += new SingleEventHandler<Cameleon>(PlugBaseChanged);
            }
            structure = p;

            // The initial size is taken from the plug's control.
            size = plug.Control.Size;

            Name = null;

            init();
        }


        /// <summary>
        /// Constructor that is used when processing a new hidden plugin from
        /// the user interface or when you want to create a specific 
        /// kind of PlugBox.
        /// </summary>
        /// <param name="preProcessor">The plugin to include in the structure.</param>
        /// <param name="p">The structure that this plugbox will belong to.</param>
        public GPlugBox(Hidden preProcessor, Structure p)
            : base((Atom)preProcessor)
        {
            // This box has no GuiPlug, so ToXml marks its component as Low.
            structure = p;

            Name = null;

            init();
        }

        /// <summary>
        /// Initializes plugbox with all its compontents from reference
        /// to the &apos;real&apos; underlying component
        /// </summary>
        /// <param name="xml">Xml file of plugbox</param>
        /// <param name="p">Structure that it will belong to.</param>
        public GPlugBox(XmlDocument xml, Structure p)
        {
            Virgin = true;
            inputs = new List<PortRef>();
            outputs = new List<PortRef>();
            // The structure has to be set before FromXml runs, because loading reads
            // Structure.Context and the structure's ControlSystem.
            structure = p;
            FromXml(xml);
            init();
        }

        private void init()
        {
            Virgin = true;

            // Errors raised by the component pass through HandleErrorRouting, so they reach
            // listeners as reports about this box.
            comp.ErrorDetected += new ReportErrorEventHandler(HandleErrorRouting);
            // These casts give null when the component does not implement the interface. Inputs
            // and Outputs then stay as they are.
            rec = comp as SignalReciever;
            emt = comp as SignalEmitter;
        }

        private void PlugBaseChanged(Cameleon p)
        {
            // A base swap removes this box from the structure, which hands back the links that
            // were attached to it. The box is added again before those links, so each link finds
            // its endpoint already present.
            GLink[] temp = structure.Remove(new Group[] { this });
            comp.ErrorDetected -= new ReportErrorEventHandler(HandleErrorRouting);
            comp = p.BaseComponent;
            comp.ErrorDetected += new ReportErrorEventHandler(HandleErrorRouting);
            rec = comp as SignalReciever;
            emt = comp as SignalEmitter;
            // Assigning the property to itself runs the setter: the rule is detached from the old
            // base and attached to the new one. The setter throws ArgumentException if the rule
            // does not fit the new base, and it halts the control system.
            ForwardUpdate = ForwardUpdate;
            // The setter detaches the old propagator and back rule, attaches the propagator to the
            // new base, and keeps the back rule only if it is still compatible.
            if (Propagator != null)
                Propagator = Propagator;
            structure.Add(new Group[] { this });
            structure.Add(temp);
        }

        #region Implements StructureListener

        /// <summary>
        /// Implements a StructureListener
        /// </summary>
        /// <param name="sender">Object that sent tha message</param>
        /// <param name="e">Containes the exact changes that was made.</param>
        public void StructureChangedListener(Structure sender, StructureChangedEventArgs e)
        {
            for (int ii = 0; ii < e.Count; ii++)
            {
                if (e[ii].Change == Structure.Change.ControlSystemChanged)
                {
                    ControlSystem cs = structure.ControlSystem;
                    // Update Forward update Rule
                    if (!ForwardUpdate.IsCompatible(comp, cs))
                    {
                        ForwardUpdate = (GUpdateRule)GSysLib.GUpdateRuleLib.GetCompatible(comp, cs);
                    }

                    // Update Propagator
                    // Hidden layers and output layer don't have propagators.
                    if (Propagator == null)
                        return;

                    // The propagator is settled before the back rule, because the back rule is
                    // judged against the propagator that is current at that point.
                    if (!Propagator.IsCompatible(comp, cs))
                    {
                        Propagator = (GPropagator)GSysLib.GPropagatorLib.GetCompatible(comp, cs);
                    }

                    if (!BackUpdate.IsCompatible((Atom)Propagator, cs))
                    {
                        BackUpdate = (GUpdateRule)GSysLib.GUpdateRuleLib.GetCompatible((Atom)Propagator, cs);
                    }
                }
            }
        }
        #endregion

        #region Extended Implementation of mat::Box

        /// <summary>
        /// Stub method to update the ports of the PlugBox these are all the inputs
        /// and outputs so they are up to a date and matches the number of links.
        /// </summary>
        public void CheckPorts()
        {
        }

        #endregion

        #region Bridges

        /// <summary>
        /// Gets the Control it encapsulates
        /// </summary>
        public IControl Control
        {
            get { return plug.Control; }
        }

        /// <summary>
        /// Determines if a link can be connected to the outputs of the 
        /// underlying plugin. 
        /// </summary>
        /// <param name="port">The output port of the underlying plugin</param>
        /// <returns>true if the plugin is Emitter and has atleast as many 
        /// outputs as input port</returns>
        public bool CanLinkOn(int port)
        {
            // Ports are zero-based, so a component with 3 outputs accepts ports 0 to 2.
            return comp is SignalEmitter && ((SignalEmitter)comp).Outputs.Length > port;
        }

        /// <summary>
        /// Determines if a link can be connected to the inputs of the 
        /// underlying plugin.
        /// </summary>
        /// <param name="port">The output port of the underlying plugin</param>
        /// <returns>true if the plugin is a reciever and has atleast as many 
        /// inputs as input port</returns>
        public bool CanAcceptLinkOn(int port)
        {
            // Ports are zero-based, so a component with 2 inputs accepts ports 0 and 1.
            return comp is SignalReciever &&
                ((SignalReciever)comp).Inputs.Length > port;
        }
        #endregion



        #region Properties
        /// <summary>
        /// Gets or sets the name of the plug represented by this box.
        /// CAN NOT be null! If set to null a new name will be generated.
        /// </summary>
        public string Name
        {
            get { return base.Name; }
            set 
            {
                if (base.Name == value)
                    return;

                // init sets Virgin to true again after the constructors assign null, so the first
                // name given after construction is stored exactly as passed. FromXml also runs
                // while Virgin is true, so a loaded name is stored without asking the structure.
                if (Virgin)
                {
                    base.Name = value;
                    Virgin = false;    
                    return;
                }

                // Later renames release the old name first, then take whatever name the structure
                // derives from the value, then report the rename. The stored name can therefore
                // differ from the value assigned.
                structure.ClearName(base.Name);
                base.Name = structure.GetNextName(value, null);
                structure.IAmRenamed(this);
            }
        }

        /// <summary>
        /// Gets the name of the underlying plugin.
        /// If null
        /// returns "Component"
        /// Otherwise the type name of the plugin.
        /// </summary>
        public string DefaultName
        {
            get
            {
                // A component's own name wins over its type name.
                if (Component as NamedItem != null)
                {
                    return (Component as NamedItem).Name;
                }
                else if (Component.GetBaseType() == null)
                {
                    return "Component";
                }
                else
                {
                    return Component.GetBaseType().Name;
                }
            }
        }
        /// <summary>
        /// Determines wether the underlying plugin is hidden or not.
        /// </summary>
        public bool IsHidden
        {
            get { return comp is Hidden; }
        }
        /// <summary>
        /// Can only be accessed by Superstructures.
        /// </summary>
        public PortRef Host
        {
            get { return host; }
            set { host = value; }
        }
        /// <summary>
        /// Returns the GuiPlug that this wrapper is wrapped around.
        /// </summary>
        public GuiPlug GuiPlug
        {
            get { return plug; }
        }

        /// <summary>
        /// Garantees that the parentpropagator has a valid Update rule.
        /// </summary>
        private void attachPropagator()
        {
            if (prop != null && comp != null)
            {
                prop.AttachTo(comp);

                // An existing back rule is kept only if it suits the new propagator under the
                // current control system. Otherwise a default or compatible one is chosen through
                // the BackUpdate setter.
                if (propRule != null && propRule.IsCompatible((Atom)prop, structure.ControlSystem))
                {
                    propRule.AttachTo((Atom)prop);
                }
                else
                {
                    getNewBackUpdate();
                }
            }
        }

        /// <summary>
        /// Detaches the parent propagator and the update rules.
        /// </summary>
        private void detachPropagator()
        {
            if (prop != null)
            {
                // The back rule is detached before its propagator, which is the reverse of the
                // attach order.
                if (propRule != null)
                    propRule.Detach();
                prop.Detach();
            }
        }

        /// <summary>
        /// Gets or sets the Propagator for this plug. The underlying 
        /// Back Update Rule will be changed to a compatible Update Rule
        /// if it exists otherwise a compatble will be choosen.
        /// </summary>
        public GPropagator Propagator
        {
            get
            {
                return (GPropagator)prop;
            }
            set
            {
                // The running state is captured before Halt, so the pause notice goes out only
                // when the control system was actually running.
                bool ss = Structure.CSIsRunning;
                Structure.Halt();
                if (value == null)
                    throw new NullReferenceException();

                detachPropagator();
                prop = value;
                attachPropagator();

                OnRuleOrPropSwitch(BoxPart.Propagator);

                // The notice goes through the structure's error event, not this box's.
                if (ss)
                    Structure.OnErrorDetected(this,
                        new ReportErrorEventArgs("Propagator Change", "The propagator has been changed and the control system paused"));
            }
        }

        /// <summary>
        /// Gets or sets the forward Update Rule for this plug.
        /// </summary>
        public GUpdateRule ForwardUpdate
        {
            get
            {
                return (GUpdateRule)compRule;
            }
            set
            {
                bool ss = Structure.CSIsRunning;
                Structure.Halt();
                if (value == null)
                    throw new NullReferenceException();
                if (!value.IsCompatible(comp, structure.ControlSystem))
                    throw new ArgumentException("The rule is not compatible");
                // The old rule is detached only after the checks above pass, so a rejected value
                // leaves the current rule attached.
                if (compRule != null)
                    compRule.Detach();
                compRule = value;

                compRule.AttachTo(comp);
                OnRuleOrPropSwitch(BoxPart.ForwardUpdate);

                if (ss)
                    Structure.OnErrorDetected(this,
                        new ReportErrorEventArgs("Update Rule Change", "The forward Update Rule has been changed and the control system paused"));
            }
        }

        /// <summary>
        /// Gets or sets the Back Update Rule for this plug.
        /// </summary>
        public GUpdateRule BackUpdate
        {
            get
            {
                return (GUpdateRule)propRule;
            }
            set
            {
                bool ss = Structure.CSIsRunning;
                Structure.Halt();
                if (value == null)
                    throw new NullReferenceException();
                if (prop != null
                    && !value.IsCompatible((Atom)prop, structure.ControlSystem))
                    throw new ArgumentException("The rule is not compatible");

                if (propRule != null)
                    propRule.Detach();
                propRule = value;
                // Without a propagator any non-null rule is accepted and stored unattached.
                // attachPropagator attaches it later if it suits the propagator assigned then.
                if (prop != null)
                {
                    propRule.AttachTo((Atom)prop);
                }

                OnRuleOrPropSwitch(BoxPart.BackUpdate);

                if (ss)
                    Structure.OnErrorDetected(this,
                        new ReportErrorEventArgs("Update Rule Change", "The back Update Rule has been changed and the control system paused"));
            }
        }

        /// <summary>
        /// Gets or sets the structure this PlugBox belongs to.
        /// </summary>
        public Structure Structure
        {
            get { return structure; }
            set
            {
                // Unsubscribing from the old structure first keeps the listener from being
                // registered twice. A new delegate over the same target and method compares equal,
                // so -= removes the earlier one.
                if (structure != null)
                    structure.ChangedEvent -= new SomeEventHandler<Structure, StructureChangedEventArgs>(StructureChangedListener);

                structure = value;

                structure.ChangedEvent += new SomeEventHandler<Structure, StructureChangedEventArgs>(StructureChangedListener);
            }
        }

        /// <summary>
        /// Gets the Control System that the Structure contained in the structure
        /// this plugbox belongs to.
        /// </summary>
        public ControlSystem ControlSystem
        {
            get { return structure.ControlSystem; }
        }

        /// <summary>
        /// Changes the backupdate to a compatible choice and if one exists
        /// change to its default update rule.
        /// </summary>
        private void getNewBackUpdate()
        {
            // The callers here only reach this with a propagator set. A direct call without one
            // throws.
            if (prop == null)
            {
                throw new InvalidOperationException("Can't get new Back Update Rule because there's no Propagator");
            }

            GUpdateRule bu = null;

            // Example: a component of type A.B.C gives the key suffix A-B-C, so the user key is
            // User_DefaultPrpagatorUpdate_A-B-C. A user setting takes precedence over the system
            // one.
            String name = comp.GetType().FullName.Replace('.', '-');

            // find the default Update Rule.
            String defaultBackRuleName = ConfigManager.GetParam("User_DefaultPrpagatorUpdate_" + name);

            if (defaultBackRuleName == null)
            {
                defaultBackRuleName = SysConfig.GetParam("Synapse_DefaultPrpagatorUpdate_" + name);
            }

            if (defaultBackRuleName != null)
            {
                bu = (GUpdateRule)GSysLib.GUpdateRuleLib.GetInstance(defaultBackRuleName);
            }

            // A configured default that is unknown or incompatible falls back to the first
            // compatible rule from the library.
            if (bu != null && !bu.IsCompatible((Atom)prop, structure.ControlSystem))
            {
                bu = null;
            }
            BackUpdate = (bu != null) ? bu : (GUpdateRule)GSysLib.GUpdateRuleLib.GetCompatible((Atom)prop, structure.ControlSystem);
        }


        private void getNewForwardUpdate()
        {
            GUpdateRule fu = null;

            String name = comp.GetType().FullName.Replace('.', '-');

            // The same lookup as the back rule uses the User_DefaultUpdate_ and
            // Synapse_DefaultUpdate_ prefixes. Key text is matched exactly, including its
            // spelling.
            String defaultForwardRuleName = ConfigManager.GetParam("User_DefaultUpdate_" + name);

            if (defaultForwardRuleName == null)
            {
                defaultForwardRuleName = SysConfig.GetParam("Synapse_DefaultUpdate_" + name);
            }

            // find the default Update Rule.
            if (defaultForwardRuleName != null)
            {
                fu = (GUpdateRule)GSysLib.GUpdateRuleLib.GetInstance(defaultForwardRuleName);
            }

            if (fu != null && !fu.IsCompatible(comp, structure.ControlSystem))
            {
                fu = null;
            }

            ForwardUpdate = (fu != null) ? fu : (GUpdateRule)GSysLib.GUpdateRuleLib.GetCompatible(comp, structure.ControlSystem);
        }

        private void getNewPropagator()
        {
            GPropagator prop = null;

            String name = comp.GetType().FullName.Replace('.', '-');

            // find the default Propagator.
            String defaultPropagatorName = ConfigManager.GetParam("User_DefaultPrpagator_" + name);

            if (defaultPropagatorName == null)
            {
                defaultPropagatorName = SysConfig.GetParam("Synapse_DefaultPrpagator_" + name);
            }

            if (defaultPropagatorName != null)
            {
                prop = (GPropagator)GSysLib.GPropagatorLib.GetInstance(defaultPropagatorName);
            }

            if (prop != null && !prop.IsCompatible(comp, structure.ControlSystem))
            {
                prop = null;
            }
            Propagator = (prop != null) ? prop : (GPropagator)GSysLib.GPropagatorLib.GetCompatible(comp, structure.ControlSystem);
        }

        public void Defaultify()
        {
            // The forward rule and propagator come first, and the back rule comes last because its
            // compatibility depends on the propagator. Assigning the propagator may already pick a
            // back rule, and the last call replaces it with the configured default where one fits.
            getNewForwardUpdate();
            getNewPropagator();
            getNewBackUpdate();
        }

        #endregion //Properties

        #region XMLserializable accelerators
        /// <summary>
        /// Returns an xml string that represents everything
        /// that has been changed with this plugbox.
        /// So the underlying plugin won't be saved.
        /// </summary>
        public override XmlDocument ToXml()
        {
            XMLProducer p = new XMLProducer(this.GUID, typeof(GPlugBox), false);

            // metadata
            p.WriteElementString("Name", Name);
            p.WriteStartElement("Position");
            p.WriteAttributeString("X", XmlConvert.ToString(location.x));
            p.WriteAttributeString("Y", XmlConvert.ToString(location.y));
            p.WriteEndElement();

            p.WriteStartElement("Size");
            p.WriteAttributeString("Width", XmlConvert.ToString(size.x));
            p.WriteAttributeString("Height", XmlConvert.ToString(size.y));
            p.WriteEndElement();

            p.EnclosePlugin(ForwardUpdate, "ForwardUpdate");
            p.EnclosePlugin(Propagator, "Propagator");
            p.EnclosePlugin(BackUpdate, "BackUpdate");
            // The Low flag records whether the box has a GuiPlug, which is what FromXml uses to
            // choose how to reload the component.
            p.EnclosePlugin(Component, "Plug", "Low", (plug == null).ToString());
            return p.Close();
        }

        /// <summary>
        /// Load a xml string of a plug.
        /// </summary>
        /// <param name="xml">XmlDocument with the plug information.</param>
        public override void FromXml(XmlDocument xml)
        {
            try
            {

                XmlNode root = XMLProducer.RootNode(xml);

                XmlNode node;
                // The Low attribute is written as True by ToXml when the box has no GuiPlug. Then
                // a bare Atom is loaded. Otherwise, or when the attribute is absent, a GuiPlug is
                // loaded and a Cameleon is unwrapped to its base.
                if (((node = root.SelectSingleNode("Plug").Attributes.GetNamedItem("Low")) != null) &&
                    bool.Parse(node.Value))
                {
                    comp = XMLProducer.GetLoadedPlugin<Atom>(
                        root.SelectSingleNode("Plug"), this.Structure.Context,
                        new ReportErrorEventHandler(HandleErrorRouting));
                }
                else
                {
                    plug = XMLProducer.GetLoadedPlugin<GuiPlug>(
                        root.SelectSingleNode("Plug"), this.Structure.Context,
                        new ReportErrorEventHandler(HandleErrorRouting));
                    comp = (plug is Cameleon) ? (plug as Cameleon).BaseComponent : (Atom)plug;
                }

                // The exception thrown here is caught by the outer catch, so a missing component
                // produces two reports: this Grievous one and the generic "Could not load" one.
                if (comp == null)
                {
                    OnErrorDetected(this, new ReportErrorEventArgs("XML Error",
                        "Missing component " + root.SelectSingleNode("Name").InnerText + ".",
                        ErrorAlert.Grievous, ErrorReportStyle.DebugFY));
                    throw new InvalidOperationException("PlugBox can not live empty.");
                }

                // comp must be set before the rules are assigned, because the ForwardUpdate and
                // Propagator setters check compatibility against it.
                GUpdateRule fu = XMLProducer.GetLoadedPlugin<GUpdateRule>(
                    root.SelectSingleNode("ForwardUpdate"),
                    new ReportErrorEventHandler(HandleErrorRouting));
                ForwardUpdate = fu != null ? fu : GSysLib.GUpdateRuleLib.GetCompatible(comp, ControlSystem);

                if (fu == null)
                {
                    OnErrorDetected(this, new ReportErrorEventArgs("XML Error",
                        "Could not load forward update, using " + ForwardUpdate.Name + " instead.",
                        ErrorAlert.Critical, ErrorReportStyle.DebugFY));
                }

                GPropagator prop = XMLProducer.GetLoadedPlugin<GPropagator>(
                    root.SelectSingleNode("Propagator"), new ReportErrorEventHandler(HandleErrorRouting));
                Propagator = prop != null ? prop : GSysLib.GPropagatorLib.GetCompatible(comp, ControlSystem);

                if (prop == null)
                {
                    OnErrorDetected(this, new ReportErrorEventArgs("XML Error",
                        "Could not load propagator, using " + Propagator.Name + " instead.",
                        ErrorAlert.Critical, ErrorReportStyle.DebugFY));
                }

                GUpdateRule bu = XMLProducer.GetLoadedPlugin<GUpdateRule>(
                    root.SelectSingleNode("BackUpdate"), new ReportErrorEventHandler(HandleErrorRouting));
                // The back rule fallback uses the Propagator assigned just above, so the three
                // rules must load in this order.
                BackUpdate = bu != null ? bu : GSysLib.GUpdateRuleLib.GetCompatible((Atom)Propagator, ControlSystem);

                if (bu == null)
                {
                    OnErrorDetected(this, new ReportErrorEventArgs("XML Error",
                        "Could not load back update, using " + BackUpdate.Name + " instead.",
                        ErrorAlert.Critical, ErrorReportStyle.DebugFY));
                }
                // Geometry and name sit in their own try. If they fail, the component and rules
                // loaded above are kept and only an Error-level report is raised.
                try
                {
                    node = root.SelectSingleNode("Position");
                    // Either spelling of the element name is accepted.
                    if (node == null)
                        node = root.SelectSingleNode("Possition");
                    Location = new Vector(XmlConvert.ToDouble(node.Attributes.GetNamedItem("X").Value),
                        XmlConvert.ToDouble(node.Attributes.GetNamedItem("Y").Value));
                    node = root.SelectSingleNode("Size");
                    Size = new Vector(XmlConvert.ToDouble(node.Attributes.GetNamedItem("Width").Value),
                        XmlConvert.ToDouble(node.Attributes.GetNamedItem("Height").Value));
                    Name = root.SelectSingleNode("Name").InnerText;
                }
                catch
                {
                    OnErrorDetected(this, 
                      new ReportErrorEventArgs("XML Error", 
                        "missing or currupt xml", ErrorAlert.Error, ErrorReportStyle.DebugFY));
                }
            }
            catch (Exception)
            {
                OnErrorDetected(this, new ReportErrorEventArgs("XML Error", 
                    "Could not load " + Name, ErrorAlert.Grievous, ErrorReportStyle.DebugFY));
            }
        }

        /// <summary>
        /// Extracts information about position and size of a plugin and returns the bounds
        /// of the plugin.
        /// </summary>
        /// <param name="xml">The xml to parse</param>
        /// <returns>The RectangleF of the plugin.</returns>
        public static RectangleF Bounds(XmlDocument xml)
        {
            RectangleF returnvalue = RectangleF.Empty;
            try
            {

                XmlNode root = XMLProducer.RootNode(xml);

                // This reads the saved geometry without building a box. Any failure, including a
                // missing element, is rethrown as ArgumentException with the cause as the inner
                // exception.
                XmlNode node = root.SelectSingleNode("Position");
                if (node == null)
                    node = root.SelectSingleNode("Possition");
                returnvalue.Location = new PointF((float)XmlConvert.ToDouble(node.Attributes.GetNamedItem("X").Value),
                    (float)XmlConvert.ToDouble(node.Attributes.GetNamedItem("Y").Value));
                node = root.SelectSingleNode("Size");
                returnvalue.Size = new SizeF((float)XmlConvert.ToDouble(node.Attributes.GetNamedItem("Width").Value),
                    (float)XmlConvert.ToDouble(node.Attributes.GetNamedItem("Height").Value));
            }
            catch(Exception e)
            {
                throw new ArgumentException("Cannot extract size and location from XML.", e);
            }
            return returnvalue;
        }

        /// <summary>
        /// Generate a new GUID to this plug.
        /// </summary>
        public void GenerateNewID()
        {
            this.GUID = System.Guid.NewGuid().ToString();
            // Each attached rule that is an Atom gets its own fresh ID, separate from the box's.
            if (BackUpdate is Atom)
            {
                (BackUpdate as Atom).GUID = Guid.NewGuid().ToString();
            }
            if (ForwardUpdate is Atom)
            {
                (ForwardUpdate as Atom).GUID = Guid.NewGuid().ToString();
            }
            if (Propagator is Atom)
            {
                (Propagator as Atom).GUID = Guid.NewGuid().ToString();
            }
        }

        #endregion  // Support functions

        #region Implements group

        /// <summary>
        /// The group that this instance belongs to, if any.
        /// This is important for GuiMode handling of SubGroups.
        /// null if not part of subgroup
        /// </summary>
        public Group ParentGroup
        {
            get { return parent; }
            set { parent = value; }
        }

        /// <summary>
        /// Pointers to the underlaying gui representation. 
        /// MUST NOT BE NULL!
        /// </summary>
        public Group[] Members
        {
            // A new array is returned on every call.
            get { return new Group[] { this }; }
        }

        /// <summary>
        /// Gets members of the lowest level in the hierarichal structure.
        /// Since plugboxes are already on the lowest level, it will just
        /// return itself embedded in an array.
        /// </summary>
        public GPlugBox[] GetLowestLevel()
        {
            return new GPlugBox[] { this };
        }

        /// <summary>
        /// Plug is always base level. So it will just return itself.
        /// </summary>
        /// <returns>PlugBox itself hold in a 1 dimenstional list.</returns>
        public List<Group> GetBaselevel()
        {
            return new List<Group>(1) { this };
        }

        /// <summary>
        /// Stub method to update all the ports, i.e. the inputs and outputs
        /// to the correct number. 
        /// </summary>
        public void UpdatePorts()
        { }

        /// <summary>
        /// A collection of the ports that are in the input side of this group.
        /// 
        /// </summary>
        public List<PortRef> Inputs
        {
            get
            {
                if (rec != null)
                {
                    // This brings the port list to the length the receiver reports. It trims from
                    // the end and appends PortRefs with the next indices. Example: 2 entries and 4
                    // reported inputs add ports 2 and 3. Existing entries are kept, not recreated.
                    // With no receiver the list is returned unchanged.
                    int oldSZ = inputs.Count;
                    while (rec.Inputs.Length < inputs.Count)
                    {
                        inputs.RemoveAt(--oldSZ);
                    }
                    for (int ii = inputs.Count; rec.Inputs.Length > ii; ii++)
                    {
                        inputs.Add(new PortRef(this, ii));
                    }
                }
                return inputs;
            }
        }

        /// <summary>
        /// A collection of the ports that are in the output side of this group.
        /// </summary>
        public List<PortRef> Outputs
        {
            get
            {
                if (emt != null)
                {
                    // This is the same resizing as Inputs, driven by the emitter's output count.
                    int oldSZ = outputs.Count;
                    while (emt.Outputs.Length < outputs.Count)
                    {
                        outputs.RemoveAt(--oldSZ);
                    }
                    for (int ii = outputs.Count; emt.Outputs.Length > ii; ii++)
                    {
                        outputs.Add(new PortRef(this, ii));
                    }
                }
                return outputs;
            }
        }

        /// <summary>
        /// Returns true since plugtype is defined as the lowest level.
        /// </summary>
        public bool IsBaseLevel
        {
            get { return true; }
        }
        /// <summary>
        /// Returns whether this group is a subgroup, since since PlugBox is
        /// defined as the lowest level it will be dependant on whether it has a 
        ///  parent.
        /// </summary>
        public bool IsSubGroup
        {
            get { return parent != null; }
        }

        /// <summary>
        /// The location of the PlugBox in the UI. The <i>location</i>
        /// indicates the left corner of the box.
        /// </summary>
        public Vector Location
        {
            get { return location; }
            set { location = value; }
        }

        /// <summary>
        /// The size of the PlugBox.
        /// </summary>
        /// <returns>Size of the PlugBox.</returns>
        public Vector Size
        {
            get { return size; }
            set { size = value; }
        }
        #endregion

        #region Link Visibility
        /// <summary>
        /// This method is only used by SuperGroups. Its not implemented 
        /// for lowest level group since Plugboxes can not have any groups inside.
        /// </summary>
        /// <param name="link">The link in quetions</param>
        /// <returns>True</returns>
        public bool ShouldShow(GLink link)
        { return true; }
        #endregion

        #region error handling
        /// <summary>
        /// Event that is triggered when a plug needs to signal
        /// an error to the user.
        /// </summary>
        public event ReportErrorEventHandler ErrorDetected;

        /// <summary>
        /// Method to separate the raise implementation from
        /// interface. This is so derived classes can override
        /// the event if needed.
        /// </summary>
        /// <param name="sender">The object that raised the error.</param>
        /// <param name="args">The event arguments.</param>
        protected virtual void OnErrorDetected(Object sender, ReportErrorEventArgs args)
        {
            if (ErrorDetected != null)
            {
                ErrorDetected(sender, args);
            }
        }

        /// <summary>
        /// Method that routes and streamlines error 
        /// info to the receiver. You can override the method if 
        /// you have anything special to do. This method
        /// also makes sure that the event message
        /// is of the right type. It does not take ownership of the message
        /// so the receiver do not need to delete the message.
        /// </summary>
        /// <param name="sender">The object that raised the error.</param>
        /// <param name="args">The error report to forward.</param>
        public virtual void HandleErrorRouting(object sender, ReportErrorEventArgs args)
        {
            // This overwrites any Reference the sender set, so every forwarded report names this
            // box.
            args.Reference = this;
            OnErrorDetected(sender, args);
        }
        #endregion

        /// <summary>
        /// Returns a string representation of the object. E.g. X or Y
        /// depending on the plugin. If there is no name then an empty string is 
        /// returned.
        /// </summary>
        /// <returns>The name of the PlugBox.</returns>
        public override string ToString()
        {
            // A null name concatenates as empty, so the result is ''. A name X gives 'X'.
            return '\'' + Name + '\'';
        }

        /// <summary>
        /// Performs comparison between two PlugBoxes based on GUID
        /// </summary>
        /// <param name="other">Other PlugBox to compare with</param>
        /// <returns>0 if they are the same, otherwise values based on comparison
        /// with the later GUIDs being the largest.</returns>
        public int CompareTo(GPlugBox other)
        {
            // The same instance yields 0 without comparing. Otherwise the GUID strings decide the
            // order.
            if (other != this)
                return GUID.CompareTo(other.GUID);
            return 0;
        }

        #region SettingProvider Members

        /// <summary>
        /// Returns the settingstable for this object.
        /// </summary>
        /// <returns>A settingtable holding the settings.</returns>
        public SettingTable GetSettings()
        {
            return new GPlugBoxSettings(this).GetSettings();            
        }


        #endregion

    }
}
