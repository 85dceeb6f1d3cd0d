/*
 * Empty base class shared by the string marshaling helpers, carrying a static flag initialized to
 * true.
 */
namespace msclr.interop
{
    internal unsafe class context_node_base
    {
        public static bool _Needs_Context = true;

        public context_node_base()
        {
        }
    }
}
