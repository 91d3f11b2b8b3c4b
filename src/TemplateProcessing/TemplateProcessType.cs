/*
 * Declares the states a template processor can be in and the names of the variables it works with.
 */
namespace TemplateProcessing
{

    public enum TemplateProcessorState
    {
        Idle,
        Generating,
        Verifying
    }

    public enum VariableName
    {
        template_path,
        document_path,
        profile_path,
        root_package,
        models,
        execute_sql_statement,
        processing_options
    }

}
