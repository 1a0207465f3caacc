using TreehouseObjectLib;
using TreehouseModel;

namespace TreehouseObjectLib
{
}
