using RepositoryAccess;
using System;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using EA;
using log4net;
using log4net.Config;

namespace TemplateProcessing
{
    /// <summary>
    /// Section names
    /// </summary>
    public enum SectionName
    {
        /// <summary>
        /// Document generator
        /// </summary>
        [SectionInfo(new SectionName[] {}, typeof(DocumentGenerator), null,
            @"This section is a top level section and serves as parent for other sections or text in the template. This section can't be specified by the user, but may be used in variables which will be processed as global variables.")]
        DG,
        /// <summary>
        /// Package
        /// </summary>
        [SectionInfo(new SectionName[] { SectionName.DG, SectionName.Model }, typeof(EAPackage), "Packages",
            @"This section is evaluated for each package found in the repository starting with the root package defined by the user. If the package has child packages, they are evaluated before evaluating next package on the same level.")]
        Package,
        /// <summary>
        /// Element
        /// </summary>
        [SectionInfo(new SectionName[] { SectionName.Package }, typeof(EAElement), "Elements",
            @"This section is evaluated for each element associated with or contained in the package. Any child elements of an element are evaluated before evaluating next element on the same level.")]
        Element,
        /// <summary>
        /// Diagram
        /// </summary>
        [SectionInfo(new SectionName[] { SectionName.Package, SectionName.Element }, typeof(EADiagram), "Diagrams",
            @"Depending on the parent section, this section is evaluated for each diagram contained in the evaluated package or element.")]
        Diagram,
        /// <summary>
        /// Diagram in which the element is represented
        /// </summary>
        [SectionInfo(new SectionName[] { SectionName.Element }, typeof(EADiagram), "PresentationDiagrams",
            @"This section is evaluated for each diagram that displays the currently evaluated element. It offers the same variables as the ``Diagram`` section.")]
        PresentationDiagram,
        /// <summary>
        /// Diagram object
        /// </summary>
        [SectionInfo(new SectionName[] { SectionName.Diagram }, typeof(EADiagramObject), "DiagramObjects",
            @"This section is evaluated for each diagram object displayed on the currently evaluated diagram. It offers the same variables as the ``Element`` section plus the coordinates related variables.")]
        DiagramObject,
        /// <summary>
        /// Attribute
        /// </summary>
        [SectionInfo(new SectionName[] { SectionName.Element, SectionName.DiagramObject, SectionName.ConnectorEnd }, typeof(EAAttribute), "Attributes",
            @"Depending on the parent section, this section is evaluated for each element, diagram object or connector end attribute.")]
        Attribute,
        /// <summary>
        /// Operation
        /// </summary>
        [SectionInfo(new SectionName[] { SectionName.Element, SectionName.DiagramObject, SectionName.ConnectorEnd }, typeof(EAOperation), "Operations",
            @"Depending on the parent section, this section is evaluated for each element, diagram object or connector end operation.")]
        Operation,
        /// <summary>
        /// Parameter
        /// </summary>
        [SectionInfo(new SectionName[] { SectionName.Operation }, typeof(EAParameter), "Parameters",
            @"This section is evaluated for each operation parameter.")]
        Parameter,
        /// <summary>
        /// Scenario
        /// </summary>
        [SectionInfo(new SectionName[] { SectionName.Element, SectionName.DiagramObject, SectionName.ConnectorEnd }, typeof(EAScenario), "Scenarios",
            @"Depending on the parent section, this section is evaluated for each element, diagram object or connector end scenario.")]
        Scenario,
        /// <summary>
        /// Scenario step
        /// </summary>
        [SectionInfo(new SectionName[] { SectionName.Scenario }, typeof(EAScenarioStep), "Steps",
            @"This section is evaluated for each scenario step defined in the evaluated scenario.")]
        ScenarioStep,
        /// <summary>
        /// Element constraint
        /// </summary>
        [SectionInfo(new SectionName[] { SectionName.Element, SectionName.DiagramObject, SectionName.Attribute, SectionName.Operation, SectionName.Connector, SectionName.ConnectorEnd }, typeof(EAConstraint), "Constraints",
            @"This section is evaluated for each constraint defined in the evaluated repository item.")]
        Constraint,
        /// <summary>
        /// Connector
        /// </summary>
        [SectionInfo(new SectionName[] { SectionName.Element, SectionName.DiagramObject }, typeof(EAConnector), "Connectors",
            @"Depending on the parent section, this section is evaluated for each element or diagram object connector. The section contains also variables for the source and destination connector ends.")]
        Connector,
        /// <summary>
        /// Connector end element
        /// </summary>
        [SectionInfo(new SectionName[] { SectionName.Connector }, typeof(EAConnectorEnd), "ConnectorEnds",
            @"This section is evaluated for each connector end belonging to the currently evaluated connector. It offers the same variables as the ``Element`` section plus the connector end related variables.")]
        ConnectorEnd,
        /// <summary>
        /// Element tag
        /// </summary>
        [SectionInfo(new SectionName[] { SectionName.Element, SectionName.DiagramObject, SectionName.Attribute, SectionName.Operation, SectionName.Connector, SectionName.ConnectorEnd }, typeof(EATag), "Tags",
            @"This section is evaluated for each element, diagram object, attribute, operation, connector or connector end tag. Note that for diagram objects and connector ends, the tagged values of the underlying element are evaluated.")]
        Tag,
        /// <summary>
        /// Model
        /// </summary>
        [SectionInfo(new SectionName[] { SectionName.DG }, null, null,
            @"This section causes the iteration in the ``Package`` section to start at the model level. Using this section, the user can jump out of the scope of the root package and start gathering information from the model in which the root package exists.")]
        Model,
        /// <summary>
        /// Repository database query
        /// </summary>
        [SectionInfo(new SectionName[] { SectionName.DG, SectionName.Package, SectionName.Element, SectionName.Diagram, SectionName.PresentationDiagram, SectionName.DiagramObject, SectionName.Attribute, SectionName.Operation, SectionName.Parameter, SectionName.Scenario, SectionName.ScenarioStep, SectionName.Constraint, SectionName.Connector, SectionName.ConnectorEnd, SectionName.Tag }, typeof(CustomQuery), null,
            @"This section represents a custom query from the user. Use this section to query any data from the repository using an SQL command.")]
        RDQuery,
        /// <summary>
        /// Repository database query row
        /// </summary>
        [SectionInfo(new SectionName[] { SectionName.RDQuery }, typeof(CustomQueryRow), "Rows",
            @"This section is evaluated for each row in the returned custom query.")]
        RDQueryRow,
        /// <summary>
        /// Put
        /// </summary>
        [SectionInfo(new SectionName[] { SectionName.DG, SectionName.Package, SectionName.Element, SectionName.Diagram, SectionName.PresentationDiagram, SectionName.DiagramObject, SectionName.Attribute, SectionName.Operation, SectionName.Parameter, SectionName.Scenario, SectionName.ScenarioStep, SectionName.Constraint, SectionName.Connector, SectionName.ConnectorEnd, SectionName.Tag, SectionName.RDQuery, SectionName.RDQueryRow }, null, null,
            @"This section has no corresponding class and it's content is evaluated as is. Use this section with some filter attributes  within another section to achieve a finer control over the output.")]
        RDPut,
        /// <summary>
        /// Remark
        /// </summary>
        [SectionInfo(new SectionName[] { SectionName.DG, SectionName.Model, SectionName.Package, SectionName.Element, SectionName.Diagram, SectionName.PresentationDiagram, SectionName.DiagramObject, SectionName.Attribute, SectionName.Operation, SectionName.Parameter, SectionName.Scenario, SectionName.ScenarioStep, SectionName.Constraint, SectionName.Connector, SectionName.ConnectorEnd, SectionName.Tag, SectionName.RDPut, SectionName.RDQuery, SectionName.RDQueryRow }, null, null,
            @"This section serves as remark and its content is not evaluated.")]
        RDRem
    }
}
