using Autodesk.Revit.Attributes;

namespace EvroLin.Commands.Slots
{
    #region Slot commands
    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0249 : SlotCommand { public Cmd0249() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0250 : SlotCommand { public Cmd0250() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0251 : SlotCommand { public Cmd0251() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0252 : SlotCommand { public Cmd0252() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0253 : SlotCommand { public Cmd0253() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0254 : SlotCommand { public Cmd0254() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0255 : SlotCommand { public Cmd0255() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0256 : SlotCommand { public Cmd0256() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0257 : SlotCommand { public Cmd0257() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0258 : SlotCommand { public Cmd0258() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0259 : SlotCommand { public Cmd0259() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0260 : SlotCommand { public Cmd0260() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0261 : SlotCommand { public Cmd0261() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0262 : SlotCommand { public Cmd0262() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0263 : SlotCommand { public Cmd0263() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0264 : SlotCommand { public Cmd0264() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0265 : SlotCommand { public Cmd0265() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0266 : SlotCommand { public Cmd0266() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0267 : SlotCommand { public Cmd0267() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0268 : SlotCommand { public Cmd0268() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0269 : SlotCommand { public Cmd0269() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0270 : SlotCommand { public Cmd0270() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0271 : SlotCommand { public Cmd0271() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0272 : SlotCommand { public Cmd0272() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0273 : SlotCommand { public Cmd0273() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0274 : SlotCommand { public Cmd0274() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0275 : SlotCommand { public Cmd0275() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0276 : SlotCommand { public Cmd0276() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0277 : SlotCommand { public Cmd0277() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0278 : SlotCommand { public Cmd0278() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0279 : SlotCommand { public Cmd0279() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0280 : SlotCommand { public Cmd0280() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0281 : SlotCommand { public Cmd0281() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0282 : SlotCommand { public Cmd0282() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0283 : SlotCommand { public Cmd0283() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0284 : SlotCommand { public Cmd0284() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0285 : SlotCommand { public Cmd0285() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0286 : SlotCommand { public Cmd0286() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0287 : SlotCommand { public Cmd0287() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0288 : SlotCommand { public Cmd0288() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0289 : SlotCommand { public Cmd0289() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0290 : SlotCommand { public Cmd0290() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0291 : SlotCommand { public Cmd0291() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0292 : SlotCommand { public Cmd0292() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0293 : SlotCommand { public Cmd0293() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0294 : SlotCommand { public Cmd0294() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0295 : SlotCommand { public Cmd0295() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0296 : SlotCommand { public Cmd0296() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0297 : SlotCommand { public Cmd0297() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0298 : SlotCommand { public Cmd0298() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0299 : SlotCommand { public Cmd0299() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0300 : SlotCommand { public Cmd0300() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0301 : SlotCommand { public Cmd0301() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0302 : SlotCommand { public Cmd0302() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0303 : SlotCommand { public Cmd0303() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0304 : SlotCommand { public Cmd0304() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0305 : SlotCommand { public Cmd0305() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0306 : SlotCommand { public Cmd0306() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0307 : SlotCommand { public Cmd0307() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0308 : SlotCommand { public Cmd0308() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0309 : SlotCommand { public Cmd0309() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0310 : SlotCommand { public Cmd0310() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0311 : SlotCommand { public Cmd0311() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0312 : SlotCommand { public Cmd0312() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0313 : SlotCommand { public Cmd0313() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0314 : SlotCommand { public Cmd0314() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0315 : SlotCommand { public Cmd0315() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0316 : SlotCommand { public Cmd0316() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0317 : SlotCommand { public Cmd0317() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0318 : SlotCommand { public Cmd0318() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0319 : SlotCommand { public Cmd0319() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0320 : SlotCommand { public Cmd0320() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0321 : SlotCommand { public Cmd0321() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0322 : SlotCommand { public Cmd0322() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0323 : SlotCommand { public Cmd0323() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0324 : SlotCommand { public Cmd0324() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0325 : SlotCommand { public Cmd0325() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0326 : SlotCommand { public Cmd0326() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0327 : SlotCommand { public Cmd0327() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0328 : SlotCommand { public Cmd0328() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0329 : SlotCommand { public Cmd0329() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0330 : SlotCommand { public Cmd0330() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0331 : SlotCommand { public Cmd0331() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0332 : SlotCommand { public Cmd0332() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0333 : SlotCommand { public Cmd0333() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0334 : SlotCommand { public Cmd0334() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0335 : SlotCommand { public Cmd0335() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0336 : SlotCommand { public Cmd0336() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0337 : SlotCommand { public Cmd0337() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0338 : SlotCommand { public Cmd0338() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0339 : SlotCommand { public Cmd0339() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0340 : SlotCommand { public Cmd0340() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0341 : SlotCommand { public Cmd0341() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0342 : SlotCommand { public Cmd0342() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0343 : SlotCommand { public Cmd0343() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0344 : SlotCommand { public Cmd0344() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0345 : SlotCommand { public Cmd0345() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0346 : SlotCommand { public Cmd0346() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0347 : SlotCommand { public Cmd0347() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0348 : SlotCommand { public Cmd0348() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0349 : SlotCommand { public Cmd0349() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0350 : SlotCommand { public Cmd0350() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0351 : SlotCommand { public Cmd0351() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0352 : SlotCommand { public Cmd0352() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0353 : SlotCommand { public Cmd0353() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0354 : SlotCommand { public Cmd0354() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0355 : SlotCommand { public Cmd0355() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0356 : SlotCommand { public Cmd0356() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0357 : SlotCommand { public Cmd0357() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0358 : SlotCommand { public Cmd0358() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0359 : SlotCommand { public Cmd0359() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0360 : SlotCommand { public Cmd0360() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0361 : SlotCommand { public Cmd0361() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0362 : SlotCommand { public Cmd0362() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0363 : SlotCommand { public Cmd0363() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0364 : SlotCommand { public Cmd0364() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0365 : SlotCommand { public Cmd0365() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0366 : SlotCommand { public Cmd0366() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0367 : SlotCommand { public Cmd0367() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0368 : SlotCommand { public Cmd0368() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0369 : SlotCommand { public Cmd0369() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0370 : SlotCommand { public Cmd0370() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0371 : SlotCommand { public Cmd0371() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0372 : SlotCommand { public Cmd0372() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0373 : SlotCommand { public Cmd0373() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0374 : SlotCommand { public Cmd0374() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0375 : SlotCommand { public Cmd0375() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0376 : SlotCommand { public Cmd0376() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0377 : SlotCommand { public Cmd0377() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0378 : SlotCommand { public Cmd0378() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0379 : SlotCommand { public Cmd0379() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0380 : SlotCommand { public Cmd0380() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0381 : SlotCommand { public Cmd0381() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0382 : SlotCommand { public Cmd0382() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0383 : SlotCommand { public Cmd0383() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0384 : SlotCommand { public Cmd0384() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0385 : SlotCommand { public Cmd0385() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0386 : SlotCommand { public Cmd0386() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0387 : SlotCommand { public Cmd0387() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0388 : SlotCommand { public Cmd0388() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0389 : SlotCommand { public Cmd0389() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0390 : SlotCommand { public Cmd0390() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0391 : SlotCommand { public Cmd0391() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0392 : SlotCommand { public Cmd0392() { } }

    [Transaction(TransactionMode.Manual)]
    public sealed class Cmd0393 : SlotCommand { public Cmd0393() { } }

    #endregion
}
