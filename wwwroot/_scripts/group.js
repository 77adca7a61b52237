// Groups page (group.aspx): the groups; one is edited in the middle frame.
$(document).ready(function () {
    xrmgrid.ListPage('get_grid_group', 'group_edit.aspx');
});
