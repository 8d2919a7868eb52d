/*
 * Bundles a list of route nodes with an int array. The constructor stores both references as
 * given, without copying.
 */
using System.Collections.Generic;

namespace JalreRix.Data.DTO;

public class GetRouteDataResult
{
    public List<RouteDataDto> RouteDataList { get; set; }
    public int[] RandomInterval { get; set; }

    public GetRouteDataResult(List<RouteDataDto> routeDataList, int[] randomInterval)
    {
        RouteDataList = routeDataList;
        RandomInterval = randomInterval;
    }
}
