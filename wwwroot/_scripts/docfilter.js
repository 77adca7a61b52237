// Extended filter (docfilter.aspx, in the middle frame of the documents page): the search runs
// in the documents grid of the page around it.
function docfilter_FilterSet(ctl) {
    actFilter[ctl.name.replace('actFilter_', '')] = $(ctl).val();
}

function docfilter_Clear() {
    location.href = 'docfilter.aspx';
}

function docfilter_Search() {
    $.each(actFilter, function (key, value) {
        parent.actFilter[key] = value;
        parent.$('#actFilter_' + key).val(value);
    });
    parent.docs_GridLoad();
}
