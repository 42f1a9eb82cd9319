public class ZAssetBundleManifestUpdateStart : ZGameEvent
{
}
