using Talteto.HWApi.Implementation;
using Talteto.HWApi.Interface;
using Talteto.HWApi.Interface.ConnectionBox;
using Talteto.HWApi.Interface.Diag;
using Talteto.HWApi.Interface.OpControls;
using Talteto.HWApi.Interface.RFID;
using Talteto.HWApi.Interface.TypeLabel;

namespace Talteto.HWApi
{
  /// <summary>
  /// Represents the entry point for this library.
  /// </summary>
  public class HWApi : IHWApi2
  {
    /// <summary>
    /// All fields are static, so every HWApi object, including one built with the default
    /// constructor, shares the same set of sub-apis.
    /// </summary>
    private static HWApi sHWApiInstance;
    private static OpControls sOpControls;
    private static TypeLabel sTypeLabel;
    private static Diag sDiag;
    private static Implementation.ConnectionBox sConnectionBox;
    private static RFID sRFID;

    /// <summary>
    /// Returns an instance of this library. Should be used instead of the default constructor.
    /// </summary>
    /// <returns>A representation of this libary.</returns>
    public static IHWApi Get()
    {
      // Created on the first call; every later call returns that same instance.
      return sHWApiInstance ?? (sHWApiInstance = new HWApi());
    }

    /// <summary>
    /// Gets a sub-api which handles all operator control related actions.
    /// </summary>
    /// <value>The op controls.</value>
    public IOpControls OpControls
    {
      // Each sub-api is built on the first read of its property and reused afterwards, never
      // rebuilt.
      get { return sOpControls ?? (sOpControls = new OpControls()); }
    }

    /// <summary>
    /// Gets a sub-api which handles all type label related actions.
    /// </summary>
    /// <value>The type label</value>
    public ITypeLabel TypeLabel
    {
      get { return sTypeLabel ?? (sTypeLabel = new TypeLabel()); }
    }

    /// <summary>
    /// Gets a sub-api which handles all 7 segment display related actions.
    /// </summary>
    /// <value>The diag</value>
    public IDiag Diag
    {
      get { return sDiag ?? (sDiag = new Diag()); }
    }

    /// <summary>
    /// Gets a sub-api which handles all ConnectionBox related actions.
    /// </summary>
    /// <value>The connection box</value>
    public IConnectionBox ConnectionBox
    {
      // Same lazy pattern; the object is static, so it is shared rather than owned by one HWApi.
      get { return sConnectionBox ?? (sConnectionBox = new Implementation.ConnectionBox()); }
    }

    /// <summary>
    /// Gets a sub-api which handles all RFID baseboard related actions.
    /// </summary>
    /// <value>The RFID baseboard</value>
    public IRFID RFID
    {
      get { return sRFID ?? (sRFID = new RFID()); }
    }
  }
}
