using System.Resources;

namespace SoundPatternRecognizer
{
    /// <summary>
    /// The strings of TextResources.resx: status texts, graph titles and the results table's names.
    /// </summary>
    internal class TextResources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("SoundPatternRecognizer.TextResources", typeof(TextResources).Assembly);
                return resourceMan;
            }
        }

        internal static string lbl_drawing { get { return ResourceManager.GetString("lbl_drawing"); } }
        internal static string lbl_drawn { get { return ResourceManager.GetString("lbl_drawn"); } }
        internal static string graph_title { get { return ResourceManager.GetString("graph_title"); } }
        internal static string x_title { get { return ResourceManager.GetString("x_title"); } }
        internal static string y_title { get { return ResourceManager.GetString("y_title"); } }
        internal static string num_column { get { return ResourceManager.GetString("num_column"); } }
        internal static string maxBall_column { get { return ResourceManager.GetString("maxBall_column"); } }
        internal static string maxRebound_column { get { return ResourceManager.GetString("maxRebound_column"); } }
        internal static string intensity_column { get { return ResourceManager.GetString("intensity_column"); } }
        internal static string table { get { return ResourceManager.GetString("table"); } }
    }
}
