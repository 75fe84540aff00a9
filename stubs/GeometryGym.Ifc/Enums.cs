// Stand-in for the GeometryGym IFC library (GeometryGym.Ifc): the enumerations, with the members IFCoutCommon uses.
namespace GeometryGym.Ifc
{
    public enum ShapeRepresentationType { SweptSolid, Annotation2D, GeometricCurveSet, Curve3D, GeometricSet }
    public enum IfcTextPath { LEFT }
    public enum IfcBoxAlignment { CENTRE }
    public enum IfcAnnotationTypeEnum { DIMENSION }
    public enum IfcProfileTypeEnum { AREA }
    public enum IfcKnotType { QUASI_UNIFORM_KNOTS }
    public enum IfcTrimmingPreference { CARTESIAN }
    /// <summary>
    /// The library's IfcBooleanOperator also has INTERSECTION; this stub offers only union and
    /// difference.
    /// </summary>
    public enum IfcBooleanOperator { UNION, DIFFERENCE }
    public enum IfcBeamTypeEnum { BEAM, T_BEAM, SPANDREL, NOTDEFINED }
    public enum IfcColumnTypeEnum { COLUMN }
    public enum IfcMemberTypeEnum { STRINGER, RAFTER, BRACE, MEMBER, NOTDEFINED, PLATE, CHORD }
    public enum IfcPlateTypeEnum { WEB_PLATE }
    public enum IfcSlabTypeEnum { FLOOR, LANDING }
    public enum IfcStairTypeEnum { STRAIGHT_RUN_STAIR, LADDER }
    public enum IfcRailingTypeEnum { HANDRAIL }
    public enum IfcFootingTypeEnum { CAISSON_FOUNDATION, FOOTING_BEAM, PAD_FOOTING }
    public enum IfcCoveringTypeEnum { CLADDING }
    public enum IfcBuildingElementProxyTypeEnum { ELEMENT }
    public enum IfcDiscreteAccessoryTypeEnum { INSULATOR }
    public enum IfcFastenerTypeEnum { WELD }
    public enum IfcMechanicalFastenerTypeEnum { BOLT, ANCHORBOLT }
    public enum IfcPipeSegmentTypeEnum { FLEXIBLESEGMENT }
    public enum IfcPipeFittingTypeEnum { CONNECTOR, BEND, TRANSITION, JUNCTION, OBSTRUCTION }
    public enum IfcValveTypeEnum { CHECK }
    public enum IfcBoilerTypeEnum { STEAM }
    public enum IfcPumpTypeEnum { CIRCULATOR }
    public enum IfcHeatExchangerTypeEnum { TURNOUTHEATING, SHELLANDTUBE }
    public enum IfcFlowInstrumentTypeEnum { PRESSUREGAUGE, THERMOMETER, USERDEFINED }
    public enum IfcTankTypeEnum { STORAGE }
    public enum IfcElectricMotorTypeEnum { USERDEFINED }
    public enum IfcCompressorTypeEnum { USERDEFINED }
    public enum IfcUnitaryEquipmentTypeEnum { USERDEFINED }
}
