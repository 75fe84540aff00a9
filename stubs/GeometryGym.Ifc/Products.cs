// Stand-in for the GeometryGym IFC library (GeometryGym.Ifc): project structure, elements, property sets.
// A product made with a host is placed relative to it and contained (or, if spatial, aggregated) in it.
using System;
using System.Collections.Generic;

namespace GeometryGym.Ifc
{
    public abstract class IfcRoot : BaseClassIfc
    {
        const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

        protected IfcRoot(DatabaseIfc db) : base(db) { Guid = System.Guid.NewGuid(); }

        public string GlobalId { get; set; }
        public System.Guid Guid { set { GlobalId = Encode(value); } }
        public string Name { get; set; }

        /// <summary>
        /// The 22-character IFC form of a GUID: its 128 bits in base 64.
        /// </summary>
        internal static string Encode(System.Guid g)
        {
            string hex = g.ToString("N");
            ulong hi = Convert.ToUInt64(hex.Substring(0, 16), 16), lo = Convert.ToUInt64(hex.Substring(16), 16);
            var c = new char[22];
            for (int i = 21; i >= 0; i--)
            {
                c[i] = Digits[(int)(lo & 63)];
                lo = lo >> 6 | hi << 58;
                hi >>= 6;
            }
            return new string(c);
        }

        internal override void Args(List<object> a) { a.AddRange(new object[] { GlobalId, null, Name, null }); Own(a); a.AddRange(Attr); }

        /// <summary>
        /// Adds the attributes of the subtypes that come before Attr.
        /// </summary>
        internal virtual void Own(List<object> a) { }
    }

    public abstract class IfcObjectDefinition : IfcRoot
    {
        List<IfcObjectDefinition> _parts;

        protected IfcObjectDefinition(DatabaseIfc db) : base(db) { }

        internal void Aggregate(IfcObjectDefinition part)
        {
            if (_parts == null)
                new StepEntity(Database, "IFCRELAGGREGATES", Encode(System.Guid.NewGuid()), null, null, null, this, _parts = new List<IfcObjectDefinition>());
            _parts.Add(part);
        }
    }

    public abstract class IfcObject : IfcObjectDefinition
    {
        protected IfcObject(DatabaseIfc db) : base(db) { }
        public string ObjectType { get; set; }
        internal override void Own(List<object> a) { base.Own(a); a.Add(ObjectType); }
    }

    public abstract class IfcProduct : IfcObject
    {
        protected IfcProduct(DatabaseIfc db) : base(db) { ObjectPlacement = new IfcLocalPlacement(db.World); }

        protected IfcProduct(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host.Database)
        {
            ObjectPlacement = placement ?? new IfcLocalPlacement(Database.World) { PlacementRelTo = (host as IfcProduct)?.ObjectPlacement };
            Representation = representation;
            if (this is IfcSpatialElement)
                host.Aggregate(this);
            else
                (host as IfcSpatialElement)?.Contain(this);
        }

        internal IfcObjectPlacement ObjectPlacement;
        internal IfcProductDefinitionShape Representation;
        internal override void Own(List<object> a) { base.Own(a); a.Add(ObjectPlacement); a.Add(Representation); }
    }

    public abstract class IfcSpatialElement : IfcProduct
    {
        internal IfcRelContainedInSpatialStructure Containment;

        protected IfcSpatialElement(DatabaseIfc db, string name) : base(db) { Name = name; }
        protected IfcSpatialElement(IfcObjectDefinition host, string name) : base(host, null, null) { Name = name; }

        internal void Contain(IfcProduct p) { (Containment ?? new IfcRelContainedInSpatialStructure(this)).RelatedElements.Add(p); }
        internal override void Own(List<object> a) { base.Own(a); a.Add(null); a.Add(new Raw(".ELEMENT.")); }
    }

    public class IfcBuilding : IfcSpatialElement
    {
        public IfcBuilding(DatabaseIfc db, string name) : base(db, name) { Attr = new object[3]; }
    }

    public class IfcBuildingStorey : IfcSpatialElement
    {
        public IfcBuildingStorey(IfcBuilding host, string name, double elevation) : base(host, name) { Attr = new object[] { elevation }; }
    }

    /// <summary>
    /// Aggregates the building and gives the model its length unit and representation context.
    /// </summary>
    public class IfcProject : IfcObjectDefinition
    {
        public IfcProject(IfcBuilding building, string name, IfcUnitAssignment.Length length) : base(building.Database)
        {
            Name = name;
            Attr = new object[] { null, null, null, new[] { Database.Model }, new IfcUnitAssignment(Database, length) };
            Aggregate(building);
        }
    }

    public class IfcUnitAssignment : BaseClassIfc
    {
        public enum Length { Millimetre, Centimetre, Metre, Foot, Inch, MILLI = Millimetre, CENTI = Centimetre, METRE = Metre, FOOT = Foot, INCH = Inch }

        internal IfcUnitAssignment(DatabaseIfc db, Length length) : base(db)
        {
            Func<string, BaseClassIfc> si = prefix => new StepEntity(db, "IFCSIUNIT", Raw.Star, new Raw(".LENGTHUNIT."), prefix == null ? null : new Raw(prefix), new Raw(".METRE."));
            BaseClassIfc unit = length == Length.Millimetre ? si(".MILLI.") : length == Length.Centimetre ? si(".CENTI.") : length == Length.Metre ? si(null)
                : new StepEntity(db, "IFCCONVERSIONBASEDUNIT", new StepEntity(db, "IFCDIMENSIONALEXPONENTS", 1, 0, 0, 0, 0, 0, 0), new Raw(".LENGTHUNIT."),
                    length.ToString().ToUpperInvariant(), new StepEntity(db, "IFCMEASUREWITHUNIT", new IfcLengthMeasure(length == Length.Foot ? 0.3048 : 0.0254), si(null)));
            Attr = new object[] { new[] { unit } };
        }
    }

    public class IfcOrganization : BaseClassIfc
    {
        internal readonly string Name;
        public IfcOrganization(DatabaseIfc db, string name) : base(db) { Name = name; Attr = new object[] { null, name, null, null, null }; }
    }

    public abstract class IfcObjectPlacement : BaseClassIfc
    {
        protected IfcObjectPlacement(DatabaseIfc db) : base(db) { }
    }

    public class IfcLocalPlacement : IfcObjectPlacement
    {
        readonly IfcAxis2Placement3D _placement;
        internal IfcObjectPlacement PlacementRelTo;
        public IfcLocalPlacement(IfcAxis2Placement3D placement) : base(placement.Database) { _placement = placement; }
        internal override void Args(List<object> a) { a.Add(PlacementRelTo); a.Add(_placement); }
    }

    public class IfcProductDefinitionShape : BaseClassIfc
    {
        public IfcProductDefinitionShape(IfcShapeRepresentation rep) : this(new List<IfcShapeRepresentation> { rep }) { }
        public IfcProductDefinitionShape(List<IfcShapeRepresentation> reps) : base(reps[0].Database) { Attr = new object[] { null, null, reps.ToArray() }; }
    }

    public class IfcShapeRepresentation : BaseClassIfc
    {
        readonly BaseClassIfc _context;
        readonly IfcGeometricRepresentationItem _item;

        public IfcShapeRepresentation(IfcGeometricRepresentationItem item, ShapeRepresentationType type) : base(item.Database)
        {
            _context = Database.Body;
            _item = item;
            RepresentationType = type.ToString();
            RepresentationIdentifier = type == ShapeRepresentationType.Annotation2D ? "Annotation" : "Body";
        }

        public string RepresentationIdentifier { get; set; }
        public string RepresentationType { get; set; }
        internal override void Args(List<object> a) { a.AddRange(new object[] { _context, RepresentationIdentifier, RepresentationType, new[] { _item } }); }
    }

    public abstract class IfcElement : IfcProduct
    {
        protected IfcElement(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { }
        internal override void Own(List<object> a) { base.Own(a); a.Add(null); }
    }

    /// <summary>
    /// An element whose last attribute is its PredefinedType.
    /// </summary>
    public abstract class IfcTypedElement<E> : IfcElement where E : struct
    {
        protected IfcTypedElement(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { }
        public E? PredefinedType { get; set; }
        internal override void Own(List<object> a) { base.Own(a); a.Add(PredefinedType); }
    }

    /// <summary>
    /// Here this is empty and abstract, with no subclass, so the system argument of a flow element
    /// can only be null. In IFC4, IfcDistributionSystem is a concrete system that groups the
    /// elements it serves.
    /// </summary>
    public abstract class IfcDistributionSystem { }

    public abstract class IfcFlowElement<E> : IfcTypedElement<E> where E : struct
    {
        /// <summary>
        /// The system argument is never read here, so no element is ever grouped into a system. In
        /// the library, IfcDistributionSystem is concrete and an actual system can be passed.
        /// </summary>
        protected IfcFlowElement(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation, IfcDistributionSystem system) : base(host, placement, representation) { }
    }

    public class IfcBeam : IfcTypedElement<IfcBeamTypeEnum> { public IfcBeam(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { } }
    public class IfcColumn : IfcTypedElement<IfcColumnTypeEnum> { public IfcColumn(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { } }
    public class IfcMember : IfcTypedElement<IfcMemberTypeEnum> { public IfcMember(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { } }
    public class IfcPlate : IfcTypedElement<IfcPlateTypeEnum> { public IfcPlate(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { } }
    public class IfcSlab : IfcTypedElement<IfcSlabTypeEnum> { public IfcSlab(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { } }
    public class IfcStair : IfcTypedElement<IfcStairTypeEnum> { public IfcStair(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { } }
    public class IfcRailing : IfcTypedElement<IfcRailingTypeEnum> { public IfcRailing(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { } }
    public class IfcFooting : IfcTypedElement<IfcFootingTypeEnum> { public IfcFooting(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { } }
    public class IfcCovering : IfcTypedElement<IfcCoveringTypeEnum> { public IfcCovering(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { } }
    public class IfcBuildingElementProxy : IfcTypedElement<IfcBuildingElementProxyTypeEnum> { public IfcBuildingElementProxy(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { } }
    public class IfcDiscreteAccessory : IfcTypedElement<IfcDiscreteAccessoryTypeEnum> { public IfcDiscreteAccessory(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { } }
    public class IfcFastener : IfcTypedElement<IfcFastenerTypeEnum> { public IfcFastener(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { } }

    public class IfcMechanicalFastener : IfcTypedElement<IfcMechanicalFastenerTypeEnum>
    {
        public IfcMechanicalFastener(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { }
        // NominalDiameter and NominalLength come before PredefinedType.
        internal override void Own(List<object> a) { base.Own(a); a.InsertRange(a.Count - 1, new object[2]); }
    }

    public class IfcVirtualElement : IfcElement { public IfcVirtualElement(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { } }

    public class IfcReinforcingMesh : IfcElement
    {
        public IfcReinforcingMesh(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { }
        // Steel grade, the eight mesh measures and the predefined type, none given.
        internal override void Own(List<object> a) { base.Own(a); a.AddRange(new object[10]); }
    }

    public class IfcPipeSegment : IfcFlowElement<IfcPipeSegmentTypeEnum> { public IfcPipeSegment(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation, IfcDistributionSystem system) : base(host, placement, representation, system) { } }
    public class IfcPipeFitting : IfcFlowElement<IfcPipeFittingTypeEnum> { public IfcPipeFitting(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation, IfcDistributionSystem system) : base(host, placement, representation, system) { } }
    public class IfcValve : IfcFlowElement<IfcValveTypeEnum> { public IfcValve(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation, IfcDistributionSystem system) : base(host, placement, representation, system) { } }
    public class IfcBoiler : IfcFlowElement<IfcBoilerTypeEnum> { public IfcBoiler(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation, IfcDistributionSystem system) : base(host, placement, representation, system) { } }
    public class IfcPump : IfcFlowElement<IfcPumpTypeEnum> { public IfcPump(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation, IfcDistributionSystem system) : base(host, placement, representation, system) { } }
    public class IfcHeatExchanger : IfcFlowElement<IfcHeatExchangerTypeEnum> { public IfcHeatExchanger(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation, IfcDistributionSystem system) : base(host, placement, representation, system) { } }
    public class IfcFlowInstrument : IfcFlowElement<IfcFlowInstrumentTypeEnum> { public IfcFlowInstrument(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation, IfcDistributionSystem system) : base(host, placement, representation, system) { } }
    public class IfcTank : IfcFlowElement<IfcTankTypeEnum> { public IfcTank(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation, IfcDistributionSystem system) : base(host, placement, representation, system) { } }
    public class IfcElectricMotor : IfcFlowElement<IfcElectricMotorTypeEnum> { public IfcElectricMotor(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation, IfcDistributionSystem system) : base(host, placement, representation, system) { } }
    public class IfcCompressor : IfcFlowElement<IfcCompressorTypeEnum> { public IfcCompressor(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation, IfcDistributionSystem system) : base(host, placement, representation, system) { } }
    public class IfcUnitaryEquipment : IfcFlowElement<IfcUnitaryEquipmentTypeEnum> { public IfcUnitaryEquipment(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation, IfcDistributionSystem system) : base(host, placement, representation, system) { } }

    public class IfcAnnotation : IfcProduct
    {
        public IfcAnnotation(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { }
        public IfcAnnotationTypeEnum? PredefinedType { get; set; }
        internal override void Own(List<object> a) { base.Own(a); a.Add(PredefinedType); }
    }

    /// <summary>
    /// Placed at the given placement relative to its storey.
    /// </summary>
    public class IfcGrid : IfcProduct
    {
        public IfcGrid(IfcBuildingStorey host, IfcAxis2Placement3D placement, List<IfcGridAxis> uAxes, List<IfcGridAxis> vAxes)
            : base(host, new IfcLocalPlacement(placement) { PlacementRelTo = host.ObjectPlacement }, null) { Attr = new object[] { uAxes, vAxes, null, null }; }
    }

    public class IfcGridAxis : BaseClassIfc
    {
        public IfcGridAxis(string tag, IfcCurve curve, bool sameSense) : base(curve.Database) { AxisTag = tag; Attr = new object[] { curve, sameSense }; }
        public string AxisTag { get; set; }
        internal override void Args(List<object> a) { a.Add(AxisTag); base.Args(a); }
    }

    public class IfcRelContainedInSpatialStructure : IfcRoot
    {
        public IfcRelContainedInSpatialStructure(IfcSpatialElement structure) : base(structure.Database)
        {
            structure.Containment = this;
            Attr = new object[] { RelatedElements, structure };
        }

        public SET<IfcProduct> RelatedElements { get; } = new SET<IfcProduct>();
    }

    public abstract class IfcProperty : BaseClassIfc
    {
        protected IfcProperty(DatabaseIfc db) : base(db) { }
    }

    public class IfcPropertySingleValue : IfcProperty
    {
        public IfcPropertySingleValue(DatabaseIfc db, string name, string value) : this(db, name, new IfcLabel(value)) { }
        public IfcPropertySingleValue(DatabaseIfc db, string name, IfcLabel value) : base(db) { Attr = new object[] { name, null, value, null }; }
    }

    public class IfcPropertySet : IfcRoot
    {
        readonly List<IfcProperty> _properties = new List<IfcProperty>();

        public IfcPropertySet(string name, List<IfcProperty> properties) : base(properties[0].Database) { Name = name; _properties.AddRange(properties); Attr = new object[] { _properties }; }
        public IfcPropertySet(DatabaseIfc db, string name) : base(db) { Name = name; Attr = new object[] { _properties }; }

        public void AddProperty(IfcProperty property) { _properties.Add(property); }
    }

    public class IfcRelDefinesByProperties : IfcRoot
    {
        public IfcRelDefinesByProperties(IfcObjectDefinition related, IfcPropertySet set) : base(related.Database) { Attr = new object[] { new[] { related }, set }; }
    }
}
