// Stand-in for the Mikro v14 and v15 services of the ErpEntegration library: the Mikro host program
// is not available on these machines. Both versions work the same way here, over the ERP's SQL
// Server database (see ErpEntegration.cs beside this file).
namespace ErpEntegration.Mikro.v14
{
    public class MikroAppService : ErpEntegration.Mikro.SqlServiceCaller
    {
    }
}

namespace ErpEntegration.Mikro.v14.EntObjects
{
    public class MikroEntService : ErpEntegration.Mikro.SqlEntService
    {
        public MikroEntService(ErpEntegration.Mikro.v14.MikroAppService appService) : base(appService)
        {
        }
    }
}

namespace ErpEntegration.Mikro.v15
{
    public class MikroAppService : ErpEntegration.Mikro.SqlServiceCaller
    {
    }
}

namespace ErpEntegration.Mikro.v15.EntObjects
{
    public class MikroEntService : ErpEntegration.Mikro.SqlEntService
    {
        public MikroEntService(ErpEntegration.Mikro.v15.MikroAppService appService) : base(appService)
        {
        }
    }
}
