public class ZAssetBundleManifestUpdateComplete : ZGameEvent
{
}
